/*
 * Response wrapper that adds a single shopping-cart item to the shared ResponseBase fields.
 */
namespace LANTAVO.Desktop.RestfulService.Mall {
    public class CartItemResponse : ResponseBase {
        public ShoppingCartItem CartItem { get; set; }
    }
}
