/*
 * Lists advices that await moderation and lets the user approve the selected one. It reuses the
 * advice form in read-only mode. It fetches the pending list from the service when constructed and
 * again after each approval, and it reports the outcome of each approval in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using PackageAdvicesService.Entities;
using PackageAdvicesWpfLib.Commands;
using PackageAdvicesWpfLib.Helpers;
using PackageAdvicesWpfLib.PAServiceRef;
using System.Windows.Input;

namespace PackageAdvicesWpfLib.ViewModel
{
	public class EditAdviceListViewModel : AddAdviceViewModel
	{
		/// <summary>
		/// Kept here because the protected base constructor this class uses leaves the base copies
		/// unset.
		/// </summary>
		private readonly GoogleUser currentUser;
		private readonly PAServiceClient paServiceClient;
		public EditAdviceListViewModel(PAServiceClient paServiceClient, GoogleUser currentUser)
		{
			this.paServiceClient = paServiceClient;
			this.currentUser = currentUser;
			// Calls the service synchronously during construction, so a failing call surfaces as
			// an exception from the constructor.
			Tips = GetNotModeratedTips();
		}

		private List<Advice> tips;
		public List<Advice> Tips
		{
			get { return tips; }
			set
			{
				tips = value;
				RaisePropertyChanged("Tips");
			}
		}

		private Advice selectedAdvice;
		public Advice SelectedAdvice
		{
			get { return selectedAdvice; }
			set
			{
				selectedAdvice = value;
				RaisePropertyChanged("SelectedAdvice");
			}
		}

		public override bool IsReadOnly
		{
			get { return true; }
		}

		private ICommand approveAdviceCommand;
		public ICommand ApproveAdviceCommand
		{
			get { return approveAdviceCommand ?? (approveAdviceCommand = new DelegateCommandNew(ApproveAdvice, o => SelectedAdvice != null)); }
		}

		public bool ApproveAdviceCommandVisible
		{
			get { return true; }
		}

		private void ApproveAdvice(object param)
		{
			try
			{
				if (!paServiceClient.ApproveTableAdvice(currentUser.AccessToken, currentUser.RefreshToken,
														UserAccountType.Google, string.Empty, SelectedAdvice))
				{
					MessageBox.Show(Application.Current.MainWindow, "Advice was not approved.", "Error");
					return;
				}
				// Reloads the list from the service. The new list replaces the old one and raises
				// a change for Tips.
				Tips = GetNotModeratedTips();
				MessageBox.Show(Application.Current.MainWindow, "Advice successfully approved.", "Info");
			}
			catch (Exception ex)
			{
				MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error");
			}
		}

		private List<Advice> GetNotModeratedTips()
		{
			// Without an access token the service is not called, and Tips becomes null rather than
			// an empty list.
			return !string.IsNullOrEmpty(currentUser.AccessToken)
						? paServiceClient.GetNotModaratedTableTips(currentUser.AccessToken, currentUser.RefreshToken,
																   UserAccountType.Google, string.Empty).Tips
						: null;
		}
	}
}
