using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Setup.Core;

using Zaltavex.OutlookConnectorDefs.Interfaces.Certificates;
using Zaltavex.OutlookConnectorDefs.Objects;
using DeployOutlookAddIn.Forms;

namespace Setup.Forms.WizardPages.Base
{
	/// <summary>
	/// Base of all wizard pages. It holds button states and raises the events the wizard reacts to.
	/// It also answers certificate checks by asking the user.
	/// </summary>
	public class Page : UserControl, ILocalizable, ICertificateValidation
	{
		public enum InstallationType
		{
			itStandardInstall = 0,
			itAdministrativeInstall
		}

		#region Protected data members

		protected Action m_buttonsChanged;
		protected Action m_installationFinished;
		protected Action m_pageSwitchRequested;
		protected Action m_actionCompleted;

		/// <summary>
		/// Caption of page, used as title in wizard. Do not make it read-only (private). Derived classes have to make access via base.Property
		/// </summary>
		protected string m_caption;

		/// <summary>
		/// Button 'Back' enabled/disabled
		/// </summary>
		protected bool m_btnBack = true;

		/// <summary>
		/// Button 'Next' enabled/disabled
		/// </summary>
		protected bool m_btnNext = true;

		/// <summary>
		/// Button 'Cancel' enabled/disabled
		/// </summary>
		protected bool m_btnCancel = true;

		/// <summary>
		/// Asynchronous task flag
		/// </summary>
		protected bool m_isAction;

		/// <summary>
		/// Installation type flag, default standard installation
		/// </summary>
		protected InstallationType installationType = InstallationType.itStandardInstall;

		/// <summary>
		/// Locker (thread safe events)
		/// </summary>
		protected readonly object m_locker = new object();

		/// <summary>
		/// Last page flag
		/// This flag specifies, whether Next button works or not
		/// </summary>
		protected bool m_isLastPage;

		protected Regex RgxEmail = new Regex(".+?@.+?");

		#endregion

		private IContainer components = null;

		/// <summary>
		/// Page caption
		/// </summary>
		public string Caption
		{
			get { return m_caption; }
		}

		/// <summary>
		/// State of synchronous task ; retrieve informations, IO operations, etc...
		/// </summary>
		/// <value><c>true</c> if this instance is action; otherwise, <c>false</c>.</value>
		public bool IsAction
		{
			get { return m_isAction; }
		}

		public bool RetryAction { get; protected set; }

		/// <summary>
		/// Buttons available
		/// </summary>
		public bool BtnBack
		{
			get { return m_btnBack; }
		}

		public bool BtnNext
		{
			get { return m_btnNext; }
		}

		public bool BtnCancel
		{
			get { return m_btnCancel; }
		}

		public bool IsLastPage
		{
			get { return m_isLastPage; }
		}

		/// <summary>
		/// B1 to B3 changed
		/// </summary>
		public event Action ButtonsChanged
		{
			// Subscription is locked so the invokers below read a consistent delegate.
			add { lock (m_locker) { m_buttonsChanged += value; } }
			remove { lock (m_locker) { m_buttonsChanged -= value; } }
		}

		/// <summary>
		/// New page is requested by page controls
		/// </summary>
		public event Action PageSwitchRequested
		{
			add { lock (m_locker) { m_pageSwitchRequested += value; } }
			remove { lock (m_locker) { m_pageSwitchRequested -= value; } }
		}

		/// <summary>
		/// Fire after installation is done
		/// </summary>
		public event Action InstallationFinished
		{
			add { lock (m_locker) { m_installationFinished += value; } }
			remove { lock (m_locker) { m_installationFinished -= value; } }
		}

		/// <summary>
		///  Fire after synchronous task is done
		/// </summary>
		public event Action ActionCompleted
		{
			add { lock (m_locker) { m_actionCompleted += value; } }
			remove { lock (m_locker) { m_actionCompleted -= value; } }
		}

		/// <summary>
		/// Base constructor
		/// </summary>
		public Page()
		{
			InitializeComponent();

			// Register Page for localization
			Localizer.Instance.RegisterForLocalization(this);
		}

		/// <summary>
		/// Sets the type of the installation.
		/// </summary>
		/// <param name="type">The installation type.</param>
		public void SetInstallationType(InstallationType type)
		{
			this.installationType = type;
		}

		/// <summary>
		/// Next page action provided by Next button on Wizzard (PageManager)
		/// </summary>
		public virtual void Next() { }

		/// <summary>
		/// Skip page when action is back 
		/// Default implementation skips nothing
		/// </summary>
		/// <returns></returns>
		public virtual bool SkipBack() { return false; }

		/// <summary>
		/// Action performed by Cancel button on Wizzard (PageManager)
		/// Default implementation doing nothing
		/// </summary>
		public virtual void Cancel() { }

		/// <summary>
		/// Asynchronous task done by Action button on Wizzard (PageManager)
		/// Default implementation doing nothing
		/// </summary>
		public virtual void Action() { }

		/// <summary>
		/// Checks data provided on page when Next button is pushed
		/// </summary>
		/// <returns>True - page is valid and we can go next. False - page is invalid and we can't go to next.</returns>
		public virtual bool ValidatePage()
		{
			return true;
		}

		/// <summary>
		/// Refresh page content and controls
		/// </summary>
		public virtual void Init()
		{
			// Derived overrides should call base.Init() so the page is localized on every refresh.
			Localize();
		}

		/// <summary>
		/// Refresh page content
		/// </summary>
		public virtual void RefreshPage()
		{
		}

		/// <summary>
		/// Change all buttons at once
		/// </summary>
		/// <param name="all">Value</param>
		protected void ChangeButtons(bool all)
		{
			ChangeButtons(all, all, all);
		}

		/// <summary>
		/// Change next and back button at once
		/// </summary>
		/// <param name="next">Next button value</param>
		/// <param name="back">Back button value</param>
		protected void ChangeButtons(bool next, bool back)
		{
			// Keeps the current Cancel state.
			ChangeButtons(next, back, m_btnCancel);
		}

		/// <summary>
		/// Change buttons
		/// </summary>
		/// <param name="next">Next button state</param>
		/// <param name="back">Back button state</param>
		/// <param name="cancel">Cancel button state</param>
		protected void ChangeButtons(bool next, bool back, bool cancel)
		{
			m_btnNext = next;
			m_btnBack = back;
			m_btnCancel = cancel;
			// Raised on every call, even when no state changed.
			OnButtonsChanged();
		}

		// Events invokers

		protected void OnButtonsChanged()
		{
			Action buttonsChanged;
			// The delegate is copied under the lock and invoked outside it. Handlers can then
			// subscribe or unsubscribe without deadlock, and a concurrent removal cannot null the
			// field mid-call.
			lock (m_locker) { buttonsChanged = m_buttonsChanged; }
			if (buttonsChanged != null) buttonsChanged();
		}

		protected void OnInstallationFinished()
		{
			Action installationFinished;
			lock (m_locker) { installationFinished = m_installationFinished; }
			if (installationFinished != null) installationFinished();
		}

		protected void OnPageSwitchRequested()
		{
			Action pageSwitchRequested;
			lock (m_locker) { pageSwitchRequested = m_pageSwitchRequested; }
			if (pageSwitchRequested != null) pageSwitchRequested();
		}

		protected void OnActionCompleted()
		{
			Action actionCompleted;
			lock (m_locker) { actionCompleted = m_actionCompleted; }
			if (actionCompleted != null) actionCompleted();
		}

		// Helper functions

		protected string Colon(string text)
		{
			// Colon("Name") gives "Name:". Dots("Loading") gives "Loading ...".
			return string.Format("{0}:", text);
		}

		protected string Dots(string text)
		{
			return string.Format("{0} ...", text);
		}

		/// <summary>
		/// Clamps to the control's range, because assigning Value outside Minimum..Maximum throws.
		/// With range 1..10, 15 gives 10 and -3 gives 1.
		/// </summary>
		protected void SetNud(NumericUpDown nud, decimal value)
		{
			if (nud.Maximum < value)
			{
				nud.Value = nud.Maximum;
			}
			else if (nud.Minimum > value)
			{
				nud.Value = nud.Minimum;
			}
			else
			{
				nud.Value = value;
			}
		}

		/// <summary>
		/// Out-of-range values fall back to defValue, not the nearest bound. defValue itself must
		/// lie within range or the assignment throws.
		/// </summary>
		protected void SetNud(NumericUpDown nud, decimal value, decimal defValue)
		{
			if (nud.Maximum < value)
			{
				nud.Value = defValue;
			}
			else if (nud.Minimum > value)
			{
				nud.Value = defValue;
			}
			else
			{
				nud.Value = value;
			}
		}

		public virtual void Localize()
		{
		}

		/// <summary>
		/// May be called from a worker thread. Invoke marshals to the UI thread and blocks the
		/// caller until the user closes the dialog.
		/// </summary>
		public Zaltavex.OutlookConnectorDefs.Objects.CertificateValidationResult TrustCertificate(Zaltavex.OutlookConnectorDefs.Objects.CertificateInfo certificateInfo)
		{
			if (this.InvokeRequired)
			{
				return (CertificateValidationResult)this.Invoke(new Func<CertificateInfo, CertificateValidationResult>((s) => this.TrustCertificate(s)), certificateInfo);
			}
			else
			{
				CertificateValidationResult result = null;
				using (FormInvalidCertificate dialog = new FormInvalidCertificate(certificateInfo))
				{
					dialog.ShowDialog();

					// Read the result inside the using block, before the dialog is disposed.
					result = dialog.Result;
				}
				return result;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// components is created in InitializeComponent, so the null check only matters if
			// construction failed early.
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		}
	}
}
