using System;
using GymManagement.App.Commands;
using GymManagement.App.Services;
using GymManagement.Core.Models;

namespace GymManagement.App.ViewModels
{
    /// <summary>
    /// The member profile shown in the member list's workspace; its actions are handed back to
    /// the list, which owns the PIN checks, dialogs and reloads.
    /// </summary>
    public class MemberWorkspaceProfileViewModel : BaseViewModel
    {
        private Member _member;

        public Member Member
        {
            get => _member;
            private set
            {
                SetProperty(ref _member, value);
                OnPropertyChanged(nameof(CanRenew));
            }
        }

        /// <summary>
        /// Renewal is offered only inside the renewal window of MemberRenewalPolicy.
        /// </summary>
        public bool CanRenew => MemberRenewalPolicy.CanRenew(Member);

        public RelayCommand EditCommand { get; }
        public RelayCommand RenewCommand { get; }
        public RelayCommand DeleteCommand { get; }
        public RelayCommand CloseCommand { get; }

        public MemberWorkspaceProfileViewModel(Member member, Action onEdit, Action onRenew, Action onDelete, Action onClose)
        {
            _member = member;
            EditCommand = new RelayCommand(_ => onEdit());
            RenewCommand = new RelayCommand(_ => onRenew(), _ => CanRenew);
            DeleteCommand = new RelayCommand(_ => onDelete());
            CloseCommand = new RelayCommand(_ => onClose());
        }

        public void Refresh(Member member)
        {
            Member = member;
        }
    }
}
