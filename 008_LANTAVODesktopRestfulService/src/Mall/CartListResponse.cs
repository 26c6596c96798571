/*
 * Response wrapper that adds a list of shopping carts to the shared ResponseBase fields.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Mall {
    public class CartListResponse : ResponseBase {
        public List<ShoppingCart> CartList { get; set; }
    }
}
