using System;

namespace GymManagement.App.ViewModels
{
    public class MemberProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by MemberProfileView to close its window.
        /// </summary>
        public Action? CloseAction { get; set; }
    }
}
