/*
 * Plain data classes that form a three-level tree: a Power holds a list of Product, each Product
 * holds a list of Function, and each Function holds a list of action entries. Nothing in the
 * classes fills or checks these lists.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.Client.Announcement
{
    public class Power {

        public string code { get; set; }

        public string name { get; set; }

        public List<Product> product { get; set; }
    }

    public class Product {

        public long id { get; set; }

        public string productcode { get; set; }

        public string productname { get; set; }

        public List<Function> function { get; set; }
    }

    public class Function {

        public long functionid { get; set; }

        public string functioncode { get; set; }

        public string functionname { get; set; }

        public List<Action> action { get; set; }
    }

}
