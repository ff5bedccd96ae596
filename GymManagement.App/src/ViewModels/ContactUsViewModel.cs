/*
 * Supplies fixed, read-only support contact details and an expected response time for binding; it
 * holds no state and raises no change notifications.
 */
namespace GymManagement.App.ViewModels
{
    public class ContactUsViewModel : BaseViewModel
    {
        public string DeveloperName
        {
            get => "Jordan Doe";
        }

        public string Email
        {
            get => "support@vendor.example";
        }

        public string WhatsApp
        {
            get => "+91 00000 00000";
        }

        public string ResponseTime
        {
            get => "Within 24 hours";
        }

        public ContactUsViewModel()
        {
        }
    }
}
