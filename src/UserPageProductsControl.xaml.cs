/*
 * Binds to ProductsPoller.Instance and, on a purchase click, opens the localized purchase link for
 * the clicked product with the stored user's email.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NorvoNia
{
    /// <summary>
    /// Interaction logic for UserPageProductsControl.xaml
    /// </summary>
    public partial class UserPageProductsControl : UserControl
    {
        public UserPageProductsControl()
        {
            InitializeComponent();

            this.DataContext = ProductsPoller.Instance;
        }

        private void btnPurchase_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button btn = (sender as System.Windows.Controls.Button);

            // The button's DataContext must be a ProductsPoller.Product, or the cast throws.
            ProductsPoller.Product product = (ProductsPoller.Product)btn.DataContext;

            Dictionary<string, object> user = LocalStorage.Instance["user"] as Dictionary<string, object>;
            string email = string.Empty;

            if (user != null)
            {
                // With no stored user the email stays empty; a non-string value gives null, which
                // string.Format writes as empty.
                email = user["email"] as string;
            }

            Api.OpenUrl(string.Format(NorvoNia.Localization.ExternalLinks.PurchaseProductLink, product.ProductId, email));
        }
    }
}
