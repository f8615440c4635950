/*
 * Shows a dialog that lists a contact's non-empty e-mail addresses and phone numbers and starts a
 * CallContact operation for the one the user picks. The constructor builds the controls, then
 * applies localized texts, then fills the address list; the last two steps write to controls that
 * InitializeComponent creates. Pressing Call disables the whole form until the operation reports
 * back. Success closes the dialog, and failure re-enables it so the user can try again or cancel.
 * The completion handler goes through Invoke, so control changes happen on the form's thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Zaltavex.OutlookConnectorCore.Core.Operations;
using Zaltavex.OutlookConnectorCore.Core.Operations.Arguments;
using Zaltavex.OutlookConnectorCore.Core.Operations.Base;
using Microsoft.Office.Interop.Outlook;
using OutlookConnector.Forms;
using Setup.Core;

namespace DeployOutlookAddIn.Forms
{
	/// <summary>
	/// Summary description for CallContact.
	/// </summary>
	public class FormCallContact : System.Windows.Forms.Form
	{
		/// <summary>
		/// Holds the running call operation between OnBtnCallClick and its completion handler; each
		/// Call click replaces it with a new instance.
		/// </summary>
		private CallContact m_callContact;

		#region component designer

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
		private System.Windows.Forms.Button btnCall;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lbContactName;
		private System.Windows.Forms.Label lbAddresses;
		private System.Windows.Forms.Label lbContactNameText;
		private System.Windows.Forms.ComboBox cbAddresses;
		private System.Windows.Forms.Label lbCalling;

		#endregion

		/// <summary>
		/// constructor
		/// </summary>
		public FormCallContact(ContactItem contactItem)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent( );

			// Runs after InitializeComponent because it overwrites the placeholder texts the
			// designer assigns.
			this.Localize( );

			AnalyzeContactItem( contactItem );			

			this.Icon = Core.Images.ImageProvider.GetSyncIcon(Core.Images.ImageProvider.SyncIcon.Form);
		}

		/// <summary>
		/// localize controls
		/// </summary>
		private void Localize( )
		{
			this.Text = Localizer.Instance.GetText( "CALL_CAPTION" );
			lbAddresses.Text = Tools.Colon( Localizer.Instance.GetText( "CALL_TARGETADDRESS" ) );
			lbContactName.Text = Tools.Colon( Localizer.Instance.GetText( "CALL_CONTACTNAME" ) );
			lbCalling.Text = Tools.Dots( Localizer.Instance.GetText( "CALL_CALLING" ) );
			btnCall.Text = Localizer.Instance.GetText( "CALL_BTN_CALL" );
			btnCancel.Text = Localizer.Instance.GetText( "CALL_BTN_CANCEL" );
		}

		private void AnalyzeContactItem( ContactItem contactItem )
		{
			if ( contactItem != null )
			{
				// Formatting with "{0}" turns a null FullName into an empty string, so the label
				// is blank rather than null.
				this.lbContactNameText.Text = string.Format( "{0}", contactItem.FullName );

				// Entries are added in this fixed order, the three e-mail fields first and then
				// the telephone fields. AddAddress drops empty values, so a contact with only a
				// home and a mobile number yields a two-item list with home first.
				AddAddress( contactItem.Email1Address );
				AddAddress( contactItem.Email2Address );
				AddAddress( contactItem.Email3Address );
				AddAddress( contactItem.AssistantTelephoneNumber );
				AddAddress( contactItem.Business2TelephoneNumber );
				AddAddress( contactItem.BusinessTelephoneNumber );
				AddAddress( contactItem.CallbackTelephoneNumber );
				AddAddress( contactItem.CarTelephoneNumber );
				AddAddress( contactItem.CompanyMainTelephoneNumber );
				AddAddress( contactItem.HomeTelephoneNumber );
				AddAddress( contactItem.Home2TelephoneNumber );
				AddAddress( contactItem.OtherTelephoneNumber );
				AddAddress( contactItem.PagerNumber );
				AddAddress( contactItem.PrimaryTelephoneNumber );
				AddAddress( contactItem.MobileTelephoneNumber );
				AddAddress( contactItem.RadioTelephoneNumber );
				AddAddress( contactItem.TTYTDDTelephoneNumber );

				// When no usable address exists, a localized placeholder becomes the only entry
				// and Call is disabled, so the placeholder text can never be dialed.
				if ( cbAddresses.Items.Count == 0 )
				{
					AddAddress( Localizer.Instance.GetText( "CALL_NOADDRESS" ) );
					btnCall.Enabled = false;
				}

				// At this point there is at least one item, either real addresses or the
				// placeholder, so index 0 exists.
				cbAddresses.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// add address
		/// </summary>
		/// <param name="address"></param>
		private void AddAddress( string address )
		{
			// Null and empty strings are skipped. Duplicates are kept, so the same number stored
			// in two fields appears twice.
			if ( !string.IsNullOrEmpty( address ) )
			{
				cbAddresses.Items.Add( address );
			}
		}

		/// <summary>
		/// retrieves currently selected address
		/// </summary>
		/// <returns></returns>
		private string GetAddress( )
		{
			// Reads the item at SelectedIndex, which AnalyzeContactItem set to 0 and the drop-down
			// list style keeps on an existing entry.
			return cbAddresses.Items[ cbAddresses.SelectedIndex ] as string;
		}

		#region events

		/// <summary>
		/// btn call click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnBtnCallClick( object sender, EventArgs e )
		{
			// dsiable 
			this.EnableForm( false );

			// A new operation is created on each click for the selected entry. The handler is
			// attached before Start so that a fast completion is not missed.
			m_callContact = new CallContact( GetAddress( ), "" );
			m_callContact.OperationCompleted += OnCallContactOperationCompleted;
			m_callContact.Start( );
		}

		/// <summary>
		/// call contact operation completed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnCallContactOperationCompleted( object sender, ThreadOperationCompletedEventArgs e )
		{
			// Detaching first makes the handler run once per operation, so replacing m_callContact
			// on a later click leaves no stale subscription behind.
			m_callContact.OperationCompleted -= OnCallContactOperationCompleted;

			// This is a direct cast, so the handler assumes the completion is raised with
			// CallContactEventArgs; any other argument type throws here.
			CallContactEventArgs args = ( CallContactEventArgs )e;

			// Both the operation's IsValid flag and the event's Success flag must hold. Otherwise
			// the form is re-enabled so the user can pick another address or cancel.
			if ( m_callContact.IsValid && args.Success )
			{
				this.CloseForm( );
			}
			else
			{
				// Invoke runs EnableForm on the form's thread and blocks the calling thread until
				// it has finished.
				this.Invoke( ( MethodInvoker )delegate { EnableForm( true ); } );
			}
		}

		/// <summary>
		/// btn cancel click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnBtnCancelClick( object sender, EventArgs e )
		{
			this.CloseForm( );
		}

		/// <summary>
		/// enables fields
		/// </summary>
		/// <param name="enable"></param>
		private void EnableForm( bool enable )
		{
			// Disabling the form also disables its child controls, including Cancel, so nothing
			// can be pressed while a call is running.
			this.Enabled = enable;
			// The calling label is visible exactly while the form is disabled.
			lbCalling.Visible = !enable;
		}

		/// <summary>
		/// close from
		/// </summary>
		private void CloseForm( )
		{
			// When called off the form's thread, the method re-posts itself through Invoke. This
			// lets both the button handler and the completion handler use it.
			if ( this.InvokeRequired )
			{
				this.Invoke( ( MethodInvoker )delegate { CloseForm( ); } );
				return;
			}

			// a disabled form is not closed under Mono (the form is disabled while calling)
			this.Enabled = true;
			this.Close( );
		}

		private void DisplayError( string message )
		{
			if ( this.InvokeRequired )
			{
				// Uses the same marshalling pattern as CloseForm and passes the message through
				// Invoke's argument array.
				this.Invoke( ( Action<string> )delegate( string s ) { DisplayError( s ); }, message );
				return;
			}

			// The box takes the localized CALL_FAILED text and the message, and the using block
			// disposes it after the modal dialog returns.
			using ( FormCustomMessageBox messageBox = new FormCustomMessageBox( Localizer.Instance.GetText( "CALL_FAILED" ), message ) )
			{
				messageBox.StartPosition = FormStartPosition.CenterParent;
				messageBox.ShowDialog( );
			}
		}

		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// components can be null because InitializeComponent never assigns it.
				if ( components != null ) 
				{
					components.Dispose( );
				}
			}
			base.Dispose( disposing );
		}

		#region Designer

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent( )
		{
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel( );
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel( );
			this.lbContactName = new System.Windows.Forms.Label( );
			this.lbContactNameText = new System.Windows.Forms.Label( );
			this.lbAddresses = new System.Windows.Forms.Label( );
			this.cbAddresses = new System.Windows.Forms.ComboBox( );
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel( );
			this.btnCall = new System.Windows.Forms.Button( );
			this.btnCancel = new System.Windows.Forms.Button( );
			this.lbCalling = new System.Windows.Forms.Label( );
			this.tableLayoutPanel1.SuspendLayout( );
			this.tableLayoutPanel2.SuspendLayout( );
			this.tableLayoutPanel3.SuspendLayout( );
			this.SuspendLayout( );
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutPanel1.Controls.Add( this.tableLayoutPanel2, 0, 0 );
			this.tableLayoutPanel1.Controls.Add( this.tableLayoutPanel3, 0, 1 );
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point( 0, 0 );
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutPanel1.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 35F ) );
			this.tableLayoutPanel1.Size = new System.Drawing.Size( 404, 131 );
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Absolute, 120F ) );
			this.tableLayoutPanel2.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutPanel2.Controls.Add( this.lbContactName, 0, 0 );
			this.tableLayoutPanel2.Controls.Add( this.lbContactNameText, 1, 0 );
			this.tableLayoutPanel2.Controls.Add( this.lbAddresses, 0, 1 );
			this.tableLayoutPanel2.Controls.Add( this.cbAddresses, 1, 1 );
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point( 3, 3 );
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 3;
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 49.99999F ) );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 50.00001F ) );
			this.tableLayoutPanel2.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Absolute, 30F ) );
			this.tableLayoutPanel2.Size = new System.Drawing.Size( 398, 90 );
			this.tableLayoutPanel2.TabIndex = 0;
			// 
			// lbContactName
			// 
			this.lbContactName.AutoSize = true;
			this.lbContactName.Location = new System.Drawing.Point( 3, 0 );
			this.lbContactName.Name = "lbContactName";
			this.lbContactName.Size = new System.Drawing.Size( 35, 13 );
			this.lbContactName.TabIndex = 0;
			this.lbContactName.Text = "label1";
			// 
			// lbContactNameText
			// 
			this.lbContactNameText.AutoSize = true;
			this.lbContactNameText.Location = new System.Drawing.Point( 123, 0 );
			this.lbContactNameText.Name = "lbContactNameText";
			this.lbContactNameText.Size = new System.Drawing.Size( 35, 13 );
			this.lbContactNameText.TabIndex = 3;
			this.lbContactNameText.Text = "label4";
			// 
			// lbAddresses
			// 
			this.lbAddresses.AutoSize = true;
			this.lbAddresses.Location = new System.Drawing.Point( 3, 29 );
			this.lbAddresses.Name = "lbAddresses";
			this.lbAddresses.Size = new System.Drawing.Size( 35, 13 );
			this.lbAddresses.TabIndex = 2;
			this.lbAddresses.Text = "label3";
			// 
			// cbAddresses
			// 
			this.cbAddresses.Dock = System.Windows.Forms.DockStyle.Top;
			this.cbAddresses.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbAddresses.FormattingEnabled = true;
			this.cbAddresses.Location = new System.Drawing.Point( 123, 32 );
			this.cbAddresses.Name = "cbAddresses";
			this.cbAddresses.Size = new System.Drawing.Size( 272, 21 );
			this.cbAddresses.TabIndex = 5;
			// 
			// tableLayoutPanel3
			// 
			this.tableLayoutPanel3.ColumnCount = 3;
			this.tableLayoutPanel3.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutPanel3.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Absolute, 120F ) );
			this.tableLayoutPanel3.ColumnStyles.Add( new System.Windows.Forms.ColumnStyle( System.Windows.Forms.SizeType.Absolute, 120F ) );
			this.tableLayoutPanel3.Controls.Add( this.btnCall, 1, 0 );
			this.tableLayoutPanel3.Controls.Add( this.btnCancel, 2, 0 );
			this.tableLayoutPanel3.Controls.Add( this.lbCalling, 0, 0 );
			this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel3.Location = new System.Drawing.Point( 0, 96 );
			this.tableLayoutPanel3.Margin = new System.Windows.Forms.Padding( 0 );
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			this.tableLayoutPanel3.RowCount = 1;
			this.tableLayoutPanel3.RowStyles.Add( new System.Windows.Forms.RowStyle( System.Windows.Forms.SizeType.Percent, 100F ) );
			this.tableLayoutPanel3.Size = new System.Drawing.Size( 404, 35 );
			this.tableLayoutPanel3.TabIndex = 1;
			// 
			// btnCall
			// 
			this.btnCall.Dock = System.Windows.Forms.DockStyle.Top;
			this.btnCall.Location = new System.Drawing.Point( 167, 3 );
			this.btnCall.Name = "btnCall";
			this.btnCall.Size = new System.Drawing.Size( 114, 23 );
			this.btnCall.TabIndex = 0;
			this.btnCall.Text = "button1";
			this.btnCall.UseVisualStyleBackColor = true;
			this.btnCall.Click += new System.EventHandler( this.OnBtnCallClick );
			// 
			// btnCancel
			// 
			this.btnCancel.Dock = System.Windows.Forms.DockStyle.Top;
			this.btnCancel.Location = new System.Drawing.Point( 287, 3 );
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size( 114, 23 );
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "button2";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler( this.OnBtnCancelClick );
			// 
			// lbCalling
			// 
			this.lbCalling.AutoSize = true;
			this.lbCalling.Location = new System.Drawing.Point( 3, 0 );
			this.lbCalling.Name = "lbCalling";
			this.lbCalling.Size = new System.Drawing.Size( 35, 13 );
			this.lbCalling.TabIndex = 2;
			this.lbCalling.Text = "label1";
			this.lbCalling.Visible = false;
			// 
			// FormCallContact
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 404, 131 );
			this.ControlBox = false;
			this.Controls.Add( this.tableLayoutPanel1 );
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size( 420, 170 );
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size( 420, 170 );
			this.Name = "FormCallContact";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FormCallContact";
			this.tableLayoutPanel1.ResumeLayout( false );
			this.tableLayoutPanel2.ResumeLayout( false );
			this.tableLayoutPanel2.PerformLayout( );
			this.tableLayoutPanel3.ResumeLayout( false );
			this.tableLayoutPanel3.PerformLayout( );
			this.ResumeLayout( false );

		}
		#endregion

		#endregion
	}
}
