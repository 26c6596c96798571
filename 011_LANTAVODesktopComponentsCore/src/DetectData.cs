/*
 * Plain data holders: DetectData pairs a file name with its detection result, and DetectContent
 * carries counts and failing-file text for the Kb, runtime and update categories, all kept as
 * strings.
 */
using System;

namespace LANTAVO.Desktop.Components.Core
{
    public class DetectData {
        public String fileName { get; set; }

        public String detectResult { get; set; }
    }

    public class DetectContent { 
       public String DetectCount {get; set;}

        public String FailCount { get; set; }

        public String KbFailCount { get; set; }

        public String RuntimeFailCount { get; set; }

        public String UpdateFailCount { get; set; }

        public String KbFailFile { get; set; }

        public String RuntimeFailFile { get; set; }

        public String UpdateFailFile { get; set; }
    
    }

}
