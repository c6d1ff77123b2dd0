/*
 * A wizard page that lists each verification task as a file row followed by a tree of its
 * signature, timestamp and countersignature rows, and lets the user find, validate and verify the
 * certificate behind each one. LoadTasks rebuilds the grid on every activation, and LoadSignature
 * recurses into inner signatures. Every row's Tag holds either the FileData_Verify task or the
 * Signature the row shows. Per-signature results are kept in the task's SignaturesStatus
 * dictionary: the Get methods compute certificate or signature status, the Set methods render it
 * into the status cells, and ShowInfo writes the matching text into the info box. Signature rows
 * are always appended right after their file row, so FindTaskForSignatureRow recovers a row's task
 * by walking upward.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;

using SPS.Crypto;
using SPS.UI.WinForms.CertificateStore;

using CryptoClient;
using static CryptoClient.DataGridViewsRoutines;
using static CryptoClient.MouseRoutines;
using CryptoClient.Properties;

using Signature = SPS.Crypto.CMS.Signature;
using TimeStamp = SPS.Crypto.CMS.TimeStamp;
using MessageType = SPS.Crypto.CMS.API.CryptProvider.MessageType;
using X509Certificate2UI = SPS.UI.WinForms.CertificateStore.Viewer.X509Certificate2UI;

namespace CryptoClient.Wizard
{
	public class Verify_Certificates : VerifyDesignerHelper
	{
		private IContainer components = null;
		/// <summary>
		/// Holds one row per task plus one per signature. Tag holds the FileData_Verify or the
		/// Signature, and cells are looked up by column name.
		/// </summary>
		private DataGridView dataGridView;
		private GroupBox groupBox_Info;
		private TextBox textBox_Info;
		/// <summary>
		/// When checked, certificates are validated as rows load and after a certificate is picked.
		/// Its value goes to settings on click and to FileData_Verify.CheckCertificates when the
		/// user leaves the page.
		/// </summary>
		private CheckBox checkBox_Check;
		/// <summary>
		/// Enabled by LoadTasks only once a task in ProceedState.OK has been loaded, since only
		/// such tasks get signature rows.
		/// </summary>
		private Button button_CheckAll;
		/// <summary>
		/// Shows a paperclip on file rows whose task is not Detached; signature rows always get the
		/// empty icon.
		/// </summary>
		private DataGridViewImageColumn_WithHeaderImage Column_Detached;
		/// <summary>
		/// Tree column: the file name on file rows and the signer or timestamp label on signature
		/// rows, with children attached through AddChild.
		/// </summary>
		private DataGridViewTextBoxColumn_Tree Column_FileSign;
		/// <summary>
		/// Link cell that offers choosing or checking a certificate while the certificate status is
		/// None.
		/// </summary>
		private DataGridViewLinkColumn_ColorFix Column_CertificateStatus;
		/// <summary>
		/// Link cell that offers verifying the signature while its status is None and a certificate
		/// is known.
		/// </summary>
		private DataGridViewLinkColumn_ColorFix Column_SignStatus;
		/// <summary>
		/// Hidden by the constructor; its Click handler validates only the selected row.
		/// </summary>
		private Button button_Check;

		public Verify_Certificates( )
		{
			// Trace lines with > and < mark entry to and exit from each traced method.
			Settings.Trace( string.Format( "[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod( ).DeclaringType.ToString( ), MethodInfo.GetCurrentMethod( ).ToString( ) ) );

			InitializeComponent( );

			ToolTip toolTip = new ToolTip( );
			toolTip.AutoPopDelay = 4000;
			toolTip.InitialDelay = 1000;
			toolTip.ReshowDelay = 500;
			toolTip.ShowAlways = true;
			toolTip.SetToolTip( checkBox_Check, Properties.Resources.Text_AlwaysCheckCertificatesToolTip );

			// Because button_Check is hidden, the check box is widened into its space: starting at
			// x 5 with width 395, it ends at 400, just left of button_CheckAll at x 405.
			button_Check.Visible = false;
			checkBox_Check.Width = 395;

			Settings.Trace( string.Format( "[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod( ).DeclaringType.ToString( ), MethodInfo.GetCurrentMethod( ).ToString( ) ) );
		}

		public override void Activate( )
		{
			Settings.Trace( string.Format( "[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod( ).DeclaringType.ToString( ), MethodInfo.GetCurrentMethod( ).ToString( ) ) );

			// Going back is blocked both here and by CanGoPreviousPage returning false.
			Context.Wizard.PrevButton.Enabled = false;
			Context.Wizard.NextButton.Enabled = true;
			Context.Wizard.FinishButton.Enabled = true;

			// The using block scopes the wait cursor to LoadTasks, which may search certificate
			// stores and verify signatures for every row.
			using ( WaitCursor waitCursor = new WaitCursor( ) )
			{
				LoadTasks( );
			}

			Settings.Trace( string.Format( "[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod( ).DeclaringType.ToString( ), MethodInfo.GetCurrentMethod( ).ToString( ) ) );
		}

		public override bool CanGoNextPage( )
		{
			// The check box state is copied to the static task setting on either navigation, so
			// the next LoadTasks restores it.
			FileData_Verify.CheckCertificates = checkBox_Check.Checked;
			return true;
		}

		public override bool CanGoPreviousPage( )
		{
			FileData_Verify.CheckCertificates = checkBox_Check.Checked;
			// Returning false keeps the wizard on this page, which matches the disabled Prev
			// button.
			return false;
		}

		private void LoadTasks( )
		{
			Settings.Trace( string.Format( "[{0}] > [{1}] - ", MethodInfo.GetCurrentMethod( ).DeclaringType.ToString( ), MethodInfo.GetCurrentMethod( ).ToString( ) ) );

			// The check box is restored before rows load because LoadSignature reads it to decide
			// whether to validate certificates immediately.
			checkBox_Check.Checked = FileData_Verify.CheckCertificates;
			// Stays disabled unless some task reaches the OK branch below.
			button_CheckAll.Enabled = false;

			dataGridView.SuspendLayout( );
			dataGridView.Rows.Clear( ); // loaded afresh on every activation (Back from the results page)
			foreach ( FileData_Verify task in this.Context.Tasks )
			{
				// пополняем DataGridView
				int rowIndex = dataGridView.Rows.Add( );
				DataGridViewRow row = dataGridView.Rows[rowIndex];
				// Tag must be set before SetColumn_FileSign runs and before any signature row is
				// added, since FindTaskForSignatureRow finds the task through this Tag.
				row.Tag = task;
				row.Cells["Column_Detached"].Value =
					task.Detached ? Resources.EmptyIcon
					: Resources.sc_PapaerClip;
				row.Cells["Column_Detached"].ToolTipText =
					task.Detached ? Resources.Verify_Files_Detached_ToolTipText
					: Resources.Verify_Files_Attached_ToolTipText;

				// начинаем заполнять "Сертификат"
				row.Cells["Column_CertificateStatus"].Value = "";
				row.Cells["Column_CertificateStatus"].ToolTipText = "";

				// начинаем заполнять "Подпись"
				DataGridViewLinkCell_ColorFix linkCell = ( row.Cells["Column_SignStatus"] as DataGridViewLinkCell_ColorFix );
				// The file row's sign cell is never a link; only signature rows get clickable
				// status cells.
				linkCell.LinkEnabled = false;
				if ( task.Signatures.Count == 0 )
				{
					linkCell.Value = Resources.Text_Absent; // isn't signed
					linkCell.ToolTipText = Resources.Text_NoSignsInFile;
				}
				else
				{
					linkCell.Value = "";
					linkCell.ToolTipText = "";
				}

				// устанавливаем начало цепочки в дереве файлов и подписей
				SetColumn_FileSign( row );

				// Only successfully processed tasks get signature rows. Error, Abort and None
				// leave just the file row, whose info box then shows task.Result.Message, and any
				// other state throws.
				switch ( task.Result.State )
				{
					case ProceedState.OK:
						// устанавливаем цепочку в дереве файлов и подписей
						DataGridViewTextBoxCell_Tree parentCell = row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
						// Each top-level signature becomes a child row. LoadSignature appends its
						// inner signatures right after it, so rows end up in depth-first order
						// beneath the file row.
						foreach ( Signature signature in task.Signatures )
						{
							int signRowIndex = dataGridView.Rows.Add( );
							DataGridViewRow signRow = dataGridView.Rows[signRowIndex];
							signRow.Tag = signature; // подпись верификации, расстановка здесь верна - элементы массива расположены в порядке снизу вверх

							// заполняем строку подписи
							LoadSignature( signRow );
							// AddChild runs after LoadSignature, so a signature's descendants are
							// already attached to it when it is linked to its parent.
							parentCell.AddChild( signRow );
						}
						button_CheckAll.Enabled = true;
						break;
					case ProceedState.Error:
					case ProceedState.Abort:
					case ProceedState.None:
						break;
					default:
						throw new NotSupportedException( Resources.NotSupportedProceedState );
				}
			}
			dataGridView.ResumeLayout( );

			Settings.Trace( string.Format( "[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod( ).DeclaringType.ToString( ), MethodInfo.GetCurrentMethod( ).ToString( ) ) );
		}

		/// <summary>
		/// Fills one signature row and recursively appends rows for its inner signatures. Row.Tag
		/// must already hold the Signature, and the task's file row must sit above it.
		/// </summary>
		private void LoadSignature( DataGridViewRow Row )
		{
			Signature signature = Row.Tag as Signature;
			if ( signature == null ) throw new Exception( "LoadSignature(): signature == null" );

			FileData_Verify task = FindTaskForSignatureRow( Row );
			Settings.Trace( string.Format( "[{0}] > [{1}] - [task.InputFile = {2}]", MethodInfo.GetCurrentMethod( ).DeclaringType.ToString( ), MethodInfo.GetCurrentMethod( ).ToString( ), task.InputFile ) );

			// здесь устанавливаем сертификат при верификации
			CryptoRoutines.SignatureStatus signatureStatus;
			if ( !task.SignaturesStatus.TryGetValue( signature, out signatureStatus ) ) throw new Exception( "LoadSignature(): Can not find SignatureStatus for signature" );
			TimeStamp timestamp = signature as TimeStamp;
			// A certificate is searched for only when none is recorded yet. A row reloaded after
			// coming back to this page therefore keeps a certificate found or picked earlier,
			// together with its statuses.
			if ( signatureStatus.Certificate == null )
			{
				if ( timestamp == null )
				{
					// For plain signatures and countersignatures, IssuerSerial is matched against
					// the message's certificates and then the AddressBook and My stores.
					signatureStatus.Certificate = CryptoRoutines.FindCertificate(
						signature.IssuerSerial,
						task.Certificates,
						new StoreName[] { StoreName.AddressBook, StoreName.My }
					);
				}
				else
				{
					if ( timestamp.TSACertificate == null )
					{
						// A timestamp without an embedded TSA certificate is also matched against
						// the certificates it carries. They are merged into a new collection, so
						// task.Certificates itself is not extended.
						X509Certificate2Collection certificates = new X509Certificate2Collection( task.Certificates );
						if ( timestamp.Certificates != null ) certificates.AddRange( timestamp.Certificates );
						signatureStatus.Certificate = CryptoRoutines.FindCertificate(
							signature.IssuerSerial,
							certificates,
							new StoreName[] { StoreName.AddressBook, StoreName.My }
						);
					}
					else
					{
						// An embedded TSA certificate is used as is, but only if its issuer and
						// serial match the signature's; a mismatch aborts loading with an
						// exception.
						if ( !CryptoRoutines.CompareIssuerSerials( timestamp.TSACertificate, signature.IssuerSerial ) ) throw new Exception( "LoadSignature(): CompareIssuerSerials( timestamp.Certificate, signature.IssuerSerial ) == false" );
						signatureStatus.Certificate = timestamp.TSACertificate;
					}
				}
				// A newly found certificate, or none, always starts unchecked with no error text.
				signatureStatus.CertificateStatus = CryptoRoutines.Status.None;
				signatureStatus.CertificateErrorMessage = "";
			}

			// устанавливаем скрепку опять же, т.к. мы вошли в рекурсию по signature.InnerSignatures
			Row.Cells["Column_Detached"].Value = Resources.EmptyIcon;
			Row.Cells["Column_Detached"].ToolTipText = "";

			// устанавливаем дерево файлов и подписей
			SetColumn_FileSign( Row );

			// заполняем статус сертификата и определяем, проверять ли валидность автоматически
			if ( checkBox_Check.Checked ) GetCertificateStatus( Row );
			else SetCertificateStatus( Row );

			// заполняем статус подписи
			GetSignStatus( Row );

			// рекурсивно добавляем внутренние подписи
			DataGridViewTextBoxCell_Tree parentCell = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
			// Uses the same depth-first append as LoadTasks; a signature with no inner signatures
			// ends the recursion.
			foreach ( Signature innerSignature in signature.InnerSignatures )
			{
				int signRowIndex = dataGridView.Rows.Add( );
				DataGridViewRow signRow = dataGridView.Rows[signRowIndex];
				signRow.Tag = innerSignature; // подпись верификации, расстановка здесь верна - элементы массива расположены в порядке снизу вверх

				// заполняем строку подписи
				LoadSignature( signRow );
				parentCell.AddChild( signRow );
			}
			Settings.Trace( string.Format( "[{0}] < [{1}] - ", MethodInfo.GetCurrentMethod( ).DeclaringType.ToString( ), MethodInfo.GetCurrentMethod( ).ToString( ), task.InputFile ) );
		}

		/// <summary>
		/// Fills a row's tree cell: the input file name for a file row, or an icon, label and
		/// tooltip chosen from signature.Kind for a signature row. Link marks whether clicking the
		/// text can open a certificate or timestamp view.
		/// </summary>
		private void SetColumn_FileSign( DataGridViewRow Row )
		{
			if ( Row == null ) throw new ArgumentNullException( "SetColumn_FileSign(): Row == null" );
			DataGridViewTextBoxCell_Tree cell = Row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
			if ( cell == null ) throw new Exception( "SetColumn_FileSign(): cell == null" );

			cell.ShowCheckBox = false;

			// A row whose Tag is not a task must hold a Signature; anything else throws.
			FileData_Verify task = Row.Tag as FileData_Verify;
			if ( task == null )
			{
				Signature signature = Row.Tag as Signature;
				if ( signature == null ) throw new Exception( "SetColumn_FileSign(): task == null && signature == null" );

				task = FindTaskForSignatureRow( Row );
				CryptoRoutines.SignatureStatus signatureStatus;
				if ( !task.SignaturesStatus.TryGetValue( signature, out signatureStatus ) ) throw new Exception( "SetColumn_FileSign(): Can not find SignatureStatus for signature" );

				// установка ячейку подписи  дереве файлов и подписей		
				TimeStamp timestamp = signature as TimeStamp;
				// A Kind with no bits set above the lowest byte is treated as an ordinary
				// signature. Any higher bit routes to the timestamp test and then the
				// countersignature test, tried in that order.
				if ( ( signature.Kind & 0xFFFFFF00u ) == 0u )
				{
					// только подпись или верителефикаторный контейнер - заполняем колонку сразу же достоверными данными
					if ( timestamp != null ) throw new Exception( "SetColumn_FileSign(): signature.Kind is Signarure but timestamp != null" );
					// Linked only when a certificate is known, since clicking shows that
					// certificate.
					cell.Link = ( signatureStatus.Certificate != null );
					cell.ShowImage = true;
					cell.Image = Resources.Signature;
					// Without a certificate the label is the quoted issuer name and the serial
					// number; for issuer X and serial 0A the text is "X" - 0A. With a certificate
					// it is the subject's CN.
					cell.Value = signatureStatus.Certificate == null ?
						string.Format( "\"{0}\" - {1}", signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber )
						: Helper.GetNameComponent( signatureStatus.Certificate.Subject, "CN" );
					cell.ToolTipText = string.Format( Resources.Text_Sign2, cell.Value );
				}
				else
					if ( ( signature.Kind & MessageType.TimeStamp ) == MessageType.TimeStamp )
					{
						// штамп времени - заполняем колонку частично и устанавливаем задачу на рекурсию при успешной верификации штампа
						if ( timestamp == null ) throw new Exception( "SetColumn_FileSign(): signature.Kind is TimeStamp but timestamp == null" );
						// Timestamps are always linked: a click shows the timestamp details even
						// when no TSA certificate was found.
						cell.Link = true;
						cell.ShowImage = true;
						// The label starts with the timestamp time in day.month.year
						// hours:minutes:seconds form, then either the quoted issuer and serial or,
						// once a certificate is known, the quoted CN.
						cell.Value = signatureStatus.Certificate == null ?
							string.Format( "{0} - \"{1}\" - {2}",
								timestamp.Time.ToString( "dd.MM.yyyy HH:mm:ss" ),
								signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber
							)
							: string.Format( "{0} - \"{1}\"",
								timestamp.Time.ToString( "dd.MM.yyyy HH:mm:ss" ),
								Helper.GetNameComponent( signatureStatus.Certificate.Subject, "CN" )
							);
						// The three timestamp subtypes are tested in the order message, signature,
						// CAdES. A Kind with the timestamp bits but none of these throws
						// NotSupportedException.
						if ( ( signature.Kind & MessageType.TimeStampMessage ) == MessageType.TimeStampMessage )
						{
							cell.Image = Resources.MessageTimeStamp;
							cell.ToolTipText = string.Format( Resources.Text_MessageTimeStamp, cell.Value );
						}
						else
						{
							if ( ( signature.Kind & MessageType.TimeStampSignature ) == MessageType.TimeStampSignature )
							{
								cell.Image = Resources.SignatureTimeStamp;
								cell.ToolTipText = string.Format( Resources.Text_SignatureTimeStamp, cell.Value );
							}
							else
							{
								if ( ( signature.Kind & MessageType.TimeStampCAdESSignature ) == MessageType.TimeStampCAdESSignature )
								{
									cell.Image = Resources.CAdESTimeStamp;
									cell.ToolTipText = string.Format( Resources.Text_CAdESTimeStamp, cell.Value );
								}
								else
								{
									throw new NotSupportedException( "SetColumn_FileSign(): Not supported signature.Kind" );
								}
							}
						}
					}
					else
						if ( ( signature.Kind & MessageType.CounterSignature ) == MessageType.CounterSignature )
						{
							// встречная подпись - заполняем колонку сразу же достоверными данными
							if ( timestamp != null ) throw new Exception( "SetColumn_FileSign(): signature.Kind is CounterSignarure but timestamp != null" );
							// As with ordinary signatures, the link is enabled only when a
							// certificate is known.
							cell.Link = ( signatureStatus.Certificate != null );
							cell.ShowImage = true;
							cell.Image = Resources.CounterSignature;
							cell.Value = signatureStatus.Certificate == null ?
								string.Format( "\"{0}\" - {1}", signature.IssuerSerial.IssuerName, signature.IssuerSerial.SerialNumber )
								: Helper.GetNameComponent( signatureStatus.Certificate.Subject, "CN" );
							cell.ToolTipText = string.Format( Resources.Text_CounterSignature, cell.Value );
						}
						else
						{
							// A Kind that matches none of the three families throws.
							throw new NotSupportedException( "SetColumn_FileSign(): Not supported signature.Kind" );
						}
			}
			else
			{
				// обрабатываем файл - заполняем необходимые поля
				cell.Value = task.InputFile;
				cell.ToolTipText = task.InputFile;
			}
		}

		/// <summary>
		/// Walks upward from the row to the nearest row tagged with a task. A file row returns its
		/// own task, and a signature row returns the file row it was appended under, which holds
		/// only while rows stay in load order. Throws if no task row lies above.
		/// </summary>
		private FileData_Verify FindTaskForSignatureRow( DataGridViewRow Row )
		{
			// подбираем задачу
			for ( int i = Row.Index ; i >= 0 ; i-- )
			{
				FileData_Verify task = dataGridView.Rows[i].Tag as FileData_Verify;
				if ( task != null ) return task;
			}
			throw new Exception( "FindTaskForSignatureRow(): can not find task" );
		}

		/// <summary>
		/// Renders Certificate and CertificateStatus into the certificate cell without checking
		/// anything, then refreshes the info box from this row. It expects a signature row with an
		/// entry in SignaturesStatus.
		/// </summary>
		private void SetCertificateStatus( DataGridViewRow Row )
		{
			Signature signature = Row.Tag as Signature;
			FileData_Verify task = FindTaskForSignatureRow( Row );
			CryptoRoutines.SignatureStatus signatureStatus;
			if ( !task.SignaturesStatus.TryGetValue( signature, out signatureStatus ) ) throw new Exception( "SetCertificateStatus(): Can not find SignatureStatus for signature" );

			DataGridViewLinkCell_ColorFix cell = Row.Cells["Column_CertificateStatus"] as DataGridViewLinkCell_ColorFix;
			// With no certificate, the link lets the user pick one through the click handler.
			if ( signatureStatus.Certificate == null )
			{
				cell.Value = Resources.Text_ChooseCertificate;
				cell.ToolTipText = Resources.Text_ChooseCertificate;
				cell.LinkEnabled = true;
			}
			else
			{
				switch ( signatureStatus.CertificateStatus )
				{
					// While unchecked, the link runs GetCertificateStatus when clicked.
					case CryptoRoutines.Status.None:
						cell.Value = Resources.Text_Check;
						cell.ToolTipText = Resources.Text_Check;
						cell.LinkEnabled = true;
						break;
					// A failure turns the text red in both the normal and selected states; OK
					// restores the grid's default colors.
					case CryptoRoutines.Status.Error:
						cell.Value = Resources.Text_Error;
						cell.ToolTipText = Resources.Text_Error;
						cell.LinkEnabled = false;
						cell.Style.ForeColor = Color.Red;
						cell.Style.SelectionForeColor = Color.Red;
						break;
					case CryptoRoutines.Status.OK:
						cell.Value = Resources.Text_Valid;
						cell.ToolTipText = Resources.Text_Valid;
						cell.LinkEnabled = false;
						cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
						cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
						break;
					default:
						throw new NotSupportedException( );
				}
			}
			// This is also called for every row during loading, so the info box shows the last row
			// rendered until the selection changes.
			ShowInfo( Row );
		}

		/// <summary>
		/// Validates a signature row's certificate, records the outcome in signatureStatus and
		/// renders it; file rows are ignored. Without a certificate nothing is checked, and the
		/// cell keeps offering a choice.
		/// </summary>
		private void GetCertificateStatus( DataGridViewRow Row )
		{
			Signature signature = Row.Tag as Signature;
			if ( signature == null ) return; // пропускаем обработку для файла

			FileData_Verify task = FindTaskForSignatureRow( Row );
			CryptoRoutines.SignatureStatus signatureStatus;
			if ( !task.SignaturesStatus.TryGetValue( signature, out signatureStatus ) ) throw new Exception( "GetCertificateStatus(): Can not find SignatureStatus for signature" );
			if ( signatureStatus.Certificate != null )
			{
				// Collects messages from both checks. It starts empty so that the first message is
				// taken without a separator.
				string errorMessage = "";

				// получаем результат проверки сертификат
				signatureStatus.CertificateStatus = CryptoRoutines.Status.OK;

				// проверяем сертификата TSA
				TimeStamp timestamp = signature as TimeStamp;
				// A timestamp's certificate must also pass VerifyTimeStampCertificate. A non-empty
				// message marks Error, but the general validation below still runs.
				if ( timestamp != null )
				{
					// сертификат TSA выдан УЦ для выдачи сертификатов TSA
					errorMessage = CryptoRoutines.VerifyTimeStampCertificate( timestamp, signatureStatus.Certificate );
					if ( !string.IsNullOrEmpty( errorMessage ) )
						signatureStatus.CertificateStatus = CryptoRoutines.Status.Error;
				}

				// проверяем сертификат
				string validationErrorMessage;
				if ( !CryptoRoutines.ValidateCertificate( signatureStatus.Certificate, task.Certificates, out validationErrorMessage ) )
				{
					signatureStatus.CertificateStatus = CryptoRoutines.Status.Error;
					// When both checks fail, the messages are joined with a CRLF: messages A and B
					// become A, a line break, then B. The combined text is stored only when it is
					// non-empty.
					if ( errorMessage == "" )
						errorMessage = validationErrorMessage;
					else
						errorMessage = errorMessage + "\r\n" + validationErrorMessage;
				}

				// и устанавливаем ошибку
				if ( !string.IsNullOrEmpty( errorMessage ) )
					signatureStatus.CertificateErrorMessage = errorMessage;
			}

			// Always renders the cell, also when no certificate was found.
			SetCertificateStatus( Row );
		}

		/// <summary>
		/// Renders Status into the signature cell. With no certificate it shows a dash and no link,
		/// because verification needs a certificate.
		/// </summary>
		private void SetSignStatus( DataGridViewRow Row )
		{
			Signature signature = Row.Tag as Signature;
			FileData_Verify task = FindTaskForSignatureRow( Row );
			CryptoRoutines.SignatureStatus signatureStatus;
			if ( !task.SignaturesStatus.TryGetValue( signature, out signatureStatus ) ) throw new Exception( "SetSignStatus(): Can not find SignatureStatus for signature" );

			DataGridViewLinkCell_ColorFix cell = Row.Cells["Column_SignStatus"] as DataGridViewLinkCell_ColorFix;
			if ( signatureStatus.Certificate == null )
			{
				cell.Value = Resources.Dash;
				cell.ToolTipText = Resources.Dash;
				cell.LinkEnabled = false;
				cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
				cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
			}
			else
			{
				switch ( signatureStatus.Status )
				{
					case CryptoRoutines.Status.None:
						cell.Value = Resources.Text_Check;
						cell.ToolTipText = Resources.Text_Check;
						cell.LinkEnabled = true;
						break;
					case CryptoRoutines.Status.Error:
						cell.Value = Resources.Text_Error;
						cell.ToolTipText = Resources.Text_Error;
						cell.LinkEnabled = false;
						cell.Style.ForeColor = Color.Red;
						cell.Style.SelectionForeColor = Color.Red;
						break;
					case CryptoRoutines.Status.OK:
						cell.Value = Resources.Text_SignOK;
						cell.ToolTipText = Resources.Text_SignOK;
						cell.LinkEnabled = false;
						cell.Style.ForeColor = dataGridView.RowsDefaultCellStyle.ForeColor;
						cell.Style.SelectionForeColor = dataGridView.RowsDefaultCellStyle.SelectionForeColor;
						break;
					default:
						throw new NotSupportedException( );
				}
			}
			ShowInfo( Row );
		}

		/// <summary>
		/// Verifies a signature row, records Status and ErrorMessage, then renders them.
		/// Verification runs only when a certificate is known; otherwise the stored status is left
		/// as it is and SetSignStatus shows a dash.
		/// </summary>
		private void GetSignStatus( DataGridViewRow Row )
		{
			Signature signature = Row.Tag as Signature;
			FileData_Verify task = FindTaskForSignatureRow( Row );
			CryptoRoutines.SignatureStatus signatureStatus;
			if ( !task.SignaturesStatus.TryGetValue( signature, out signatureStatus ) ) throw new Exception( "GetSignStatus(): Can not find SignatureStatus for signature" );

			if ( signatureStatus.Certificate != null )
			{
				TimeStamp timestamp = signature as TimeStamp;
				if ( timestamp == null )
				{
					try
					{
						// Plain signatures and countersignatures are checked against the task's
						// message handle. Any exception is recorded as Error with its message
						// instead of being propagated.
						CMS.VerifySignature( task.HCRYPTMSG, signature, signatureStatus.Certificate );
						signatureStatus.Status = CryptoRoutines.Status.OK;
						signatureStatus.ErrorMessage = "";
					}
					catch ( Exception ex )
					{
						signatureStatus.Status = CryptoRoutines.Status.Error;
						signatureStatus.ErrorMessage = ex.Message;
					}
				}
				else
				{
					// VerifyTimeStamp reports failure by returning an exception rather than
					// throwing it; null means the timestamp verified.
					Exception exception = CryptoRoutines.VerifyTimeStamp( timestamp, signatureStatus.Certificate );
					if ( exception == null )
					{ // верифицированно - штамп времени
						signatureStatus.Status = CryptoRoutines.Status.OK;
						signatureStatus.ErrorMessage = "";
					}
					else
					{
						signatureStatus.Status = CryptoRoutines.Status.Error;
						signatureStatus.ErrorMessage = exception.Message;
					}
				}
			}

			SetSignStatus( Row );
		}

		/// <summary>
		/// Rewrites the info box for a row. A file row shows its processing message, and a
		/// signature row shows its signature error followed by its certificate message; a null or
		/// untagged row clears the box.
		/// </summary>
		private void ShowInfo( DataGridViewRow Row )
		{
			if ( Row == null || Row.Tag == null ) textBox_Info.Text = ""; // clear info; a row just added has no Tag yet
			else
			{
				FileData_Verify task = FindTaskForSignatureRow( Row );
				Signature signature = Row.Tag as Signature; // signature == null при верификации файла
				if ( signature == null )
				{
					// Failed, aborted or unprocessed tasks show task.Result.Message; an OK task
					// shows text only when it has no signatures.
					switch ( task.Result.State )
					{
						case ProceedState.Error:
						case ProceedState.Abort:
						case ProceedState.None:
							textBox_Info.Text = task.Result.Message;
							break;
						case ProceedState.OK: // файл подписи верифицирован успешно, но цепочка подписей и их сертификаты ещё не проверены
							if ( task.Signatures.Count == 0 ) textBox_Info.Text = Resources.Text_NoSignsInFile;
							else textBox_Info.Text = ""; // clear info
							break;
						default:
							throw new NotSupportedException( Resources.NotSupportedProceedState );
					}
				}
				else // при верификации подписи
				{
					CryptoRoutines.SignatureStatus signatureStatus;
					if ( !task.SignaturesStatus.TryGetValue( signature, out signatureStatus ) ) throw new Exception( "ShowInfo(): Can not find SignatureStatus for signature" );
					string infoSign;
					// Only an Error status contributes text, using a timestamp-specific or
					// signature-specific template.
					switch ( signatureStatus.Status )
					{
						case CryptoRoutines.Status.None:
							infoSign = "";
							break;
						case CryptoRoutines.Status.Error:
							TimeStamp timestamp = signature as TimeStamp;
							if ( timestamp == null ) infoSign = string.Format( Resources.Text_SignatureVerifyError, signatureStatus.ErrorMessage );
							else infoSign = string.Format( Resources.Text_TimeStampCheckError, signatureStatus.ErrorMessage );
							break;
						case CryptoRoutines.Status.OK:
							infoSign = "";
							break;
						default:
							throw new NotSupportedException( );
					}

					// A missing certificate is reported whatever CertificateStatus holds.
					// Otherwise only Error adds CertificateErrorMessage, so a message left from an
					// earlier failure stays hidden once the status is OK.
					string infoCertificate;
					if ( signatureStatus.Certificate == null )
						infoCertificate = string.Format( Resources.Text_CertificateNotFound );
					else
						switch ( signatureStatus.CertificateStatus )
						{
							case CryptoRoutines.Status.None:
								infoCertificate = "";
								break;
							case CryptoRoutines.Status.Error:
								infoCertificate = string.Format( Resources.Text_CertificateCheck_Error, signatureStatus.CertificateErrorMessage );
								break;
							case CryptoRoutines.Status.OK:
								infoCertificate = "";
								break;
							default:
								throw new NotSupportedException( );
						}

					// The two parts are joined with no separator; when neither has text, the box
					// is cleared.
					textBox_Info.Text = string.Format( "{0}{1}", infoSign, infoCertificate );
				}
			}
		}

		/// <summary>
		/// Dispatches clicks on signature rows by column: the tree cell opens certificate or
		/// timestamp details, the certificate cell picks or validates a certificate, and the sign
		/// cell verifies. File rows and rows of tasks not in state OK are ignored.
		/// </summary>
		private void dataGridView_CellContentClick( object sender, DataGridViewCellEventArgs e )
		{
			// делаем проверку валидности, если подпись без проверки
			if ( e.RowIndex < 0 )
				return;
			// The cursor position is read at once so the tree cell can tell whether its text or
			// image part was hit.
			Point point = Cursor.Position;
			DataGridViewRow row = dataGridView.Rows[e.RowIndex];
			FileData_Verify task = FindTaskForSignatureRow( row );

			// проверяем статус обработки файла
			if ( task.Result.State != ProceedState.OK ) return;

			// проверяем наличие подписи для проверки в строке таблицы
			Signature signature = row.Tag as Signature;
			if ( signature == null ) return;

			// ищем статус верификации для выбранной подписи
			CryptoRoutines.SignatureStatus signatureStatus;
			if ( !task.SignaturesStatus.TryGetValue( signature, out signatureStatus ) ) throw new Exception( "dataGridView_CellContentClick(): Can not find SignatureStatus for signature" );

			// показываем подробности о подписи или штампе
			// для какого типа ячейки необходимо осуществить проверку или вывести детальную информацию
			TimeStamp timestamp = signature as TimeStamp;
			if ( e.ColumnIndex == this.Column_FileSign.Index ) // если щёлкнули по ячейки, в которой хранится подпись или штамп
			{
				DataGridViewTextBoxCell_Tree cell = row.Cells["Column_FileSign"] as DataGridViewTextBoxCell_Tree;
				// The sender is expected to be the grid; mouse capture is released before a modal
				// window opens so the grid does not keep the mouse.
				Control control = sender as Control;
				if ( control != null )
				{
					// This is the same condition that made the tree cell a link: any timestamp, or
					// a signature with a known certificate.
					if ( timestamp != null || signatureStatus.Certificate != null )
					{
						if ( cell.GetCellContentPart( point ) == DataGridViewTextBoxCell_Tree.CellContentPart.Text
							|| cell.GetCellContentPart( point ) == DataGridViewTextBoxCell_Tree.CellContentPart.Image )
						{
							control.Capture = false;
							// Signatures show the certificate dialog owned by this page's handle;
							// timestamps show their own details.
							if ( timestamp == null )
								X509Certificate2UI.DisplayCertificate( signatureStatus.Certificate, Handle );
							else
								CryptoRoutines.ShowTimeStampInfo( this, null, timestamp );
						}
					}
				}
				return;
			}
			if ( e.ColumnIndex == this.Column_CertificateStatus.Index ) // если щёлкнули по ячейки, в которой хранится статус сертификата
			{
				// щёлкнули по сертификату, если его нет, выбираем сертификат
				if ( signatureStatus.CertificateStatus == CryptoRoutines.Status.None ) // проверка не осуществлена
				{
					// Reached only while CertificateStatus is None, the only state in which the
					// cell is a link. Without a certificate, a search dialog limited to this
					// signature's issuer and serial is opened.
					if ( signatureStatus.Certificate == null ) // сертификата нет
					{
						// выбираем сертификат
						List< X509IssuerSerial > serials = new List< X509IssuerSerial >( 1 );
						serials.Add( signature.IssuerSerial );
						X509Certificate2Collection additionalStore = signatureStatus.Certificate == null ? new X509Certificate2Collection( ) : new X509Certificate2Collection( signatureStatus.Certificate );
						CertificateStore certificateStore = new CertificateStore( CertificateStore.StoreType.Search, false , true, serials, additionalStore );
						// The pick counts only when the dialog returns OK with exactly one
						// certificate selected; otherwise nothing changes.
						if ( certificateStore.ShowDialog( ) == DialogResult.OK && certificateStore.SelectedCertificates.Count == 1 )
						{
							// The picked certificate starts unchecked. The tree cell is then
							// redrawn so the label switches from issuer and serial to the CN and
							// becomes a link, and the signature is re-verified with the new
							// certificate.
							signatureStatus.Certificate = certificateStore.SelectedCertificates[0];
							signatureStatus.CertificateStatus = CryptoRoutines.Status.None;
							signatureStatus.CertificateErrorMessage = "";

							// сертификат подобран - заново устанавливаем статус сертификата для конкретной верификации
							// определяем, проверять ли валидность автоматически
							if ( checkBox_Check.Checked ) GetCertificateStatus( row );
							else SetCertificateStatus( row );

							// переустанавливаем информацию о штампе времени
							SetColumn_FileSign( row );

							// пересчитывать статус подписи
							signatureStatus.Status = CryptoRoutines.Status.None;
							signatureStatus.ErrorMessage = "";
							GetSignStatus( row );
							return;
						}
					}
					else // сертификат есть
					{ // получаем статус валидности сертификата
						// A known but unchecked certificate is validated on click, whatever the
						// check box says.
						GetCertificateStatus( row );
					}
				}
				return;
			}
			// щёлкнули по значку верификации подписи
			if ( e.ColumnIndex == this.Column_SignStatus.Index && signatureStatus.Certificate != null )
			{
				// Verification runs only while the status is still unchecked; a cell already OK or
				// Error ignores clicks.
				if ( signatureStatus.Status == CryptoRoutines.Status.None )
				{
					GetSignStatus( row );
				}
			}
		}

		/// <summary>
		/// The grid allows a single full-row selection, so the info box follows the selected row
		/// and clears when nothing is selected.
		/// </summary>
		private void dataGridView_SelectionChanged( object sender, EventArgs e )
		{
			if ( dataGridView.SelectedRows.Count == 1 ) ShowInfo( dataGridView.SelectedRows[0] );
			else ShowInfo( null );
		}

		private void button_Check_Click( object sender, EventArgs e )
		{
			// Runs only with exactly one selected row; GetCertificateStatus skips file rows
			// itself.
			if ( dataGridView.SelectedRows.Count == 1 ) GetCertificateStatus( dataGridView.SelectedRows[0] );
		}

		private void button_CheckAll_Click( object sender, EventArgs e )
		{
			// Validates every signature row in grid order. Rows without a certificate are only
			// re-rendered.
			foreach ( DataGridViewRow row in dataGridView.Rows )
			{
				if ( row.Tag is Signature ) GetCertificateStatus( row );
			}
			// Each GetCertificateStatus ends in ShowInfo for its own row, so the info box is reset
			// to the selected row afterwards.
			this.dataGridView_SelectionChanged( sender, e ); // эмуляция
		}

		private void checkBox_Check_Click( object sender, EventArgs e )
		{
			// Saves the preference to settings as soon as the box is clicked; rows already shown
			// are not re-checked.
			Settings.Load( ).CheckCertificatesVerify = checkBox_Check.Checked;
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose( );
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Lays out a read-only, single-selection, full-row grid with four columns at the top, the
		/// info box beneath it at y 270, and the check box and buttons along the bottom at y 370 on
		/// a 600 by 400 page. It also wires SelectionChanged, CellContentClick and the button and
		/// check box handlers.
		/// </summary>
		private void InitializeComponent( )
		{
			DataGridViewCellStyle rowsDefaultCellStyle = new DataGridViewCellStyle( );
			this.dataGridView = new DataGridView( );
			this.Column_Detached = new DataGridViewImageColumn_WithHeaderImage( );
			this.Column_FileSign = new DataGridViewTextBoxColumn_Tree( );
			this.Column_CertificateStatus = new DataGridViewLinkColumn_ColorFix( );
			this.Column_SignStatus = new DataGridViewLinkColumn_ColorFix( );
			this.checkBox_Check = new CheckBox( );
			this.groupBox_Info = new GroupBox( );
			this.textBox_Info = new TextBox( );
			this.button_CheckAll = new Button( );
			this.button_Check = new Button( );
			( ( ISupportInitialize ) ( this.dataGridView ) ).BeginInit( );
			this.groupBox_Info.SuspendLayout( );
			this.SuspendLayout( );
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToOrderColumns = true;
			this.dataGridView.AllowUserToResizeRows = false;
			this.dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.dataGridView.BackgroundColor = SystemColors.Window;
			this.dataGridView.BorderStyle = BorderStyle.Fixed3D;
			this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Columns.AddRange( new DataGridViewColumn[] {
				this.Column_Detached,
				this.Column_FileSign,
				this.Column_CertificateStatus,
				this.Column_SignStatus } );
			this.dataGridView.Location = new Point( 5, 5 );
			this.dataGridView.MultiSelect = false;
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowHeadersVisible = false;
			rowsDefaultCellStyle.SelectionBackColor = Color.LightGray;
			rowsDefaultCellStyle.SelectionForeColor = SystemColors.ControlText;
			this.dataGridView.RowsDefaultCellStyle = rowsDefaultCellStyle;
			this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView.ShowCellErrors = false;
			this.dataGridView.ShowEditingIcon = false;
			this.dataGridView.ShowRowErrors = false;
			this.dataGridView.Size = new Size( 590, 260 );
			this.dataGridView.TabIndex = 0;
			this.dataGridView.SelectionChanged += new EventHandler( this.dataGridView_SelectionChanged );
			this.dataGridView.CellContentClick += new DataGridViewCellEventHandler( this.dataGridView_CellContentClick );
			// 
			// Column_Detached
			// 
			this.Column_Detached.DefaultHeaderCellType = typeof( DataGridViewColumnHeaderCell_WithImage );
			this.Column_Detached.HeaderImage = Resources.sc_PapaerClip;
			this.Column_Detached.HeaderText = "Column_Detached";
			this.Column_Detached.Image = Resources.EmptyIcon;
			this.Column_Detached.MinimumWidth = 25;
			this.Column_Detached.Name = "Column_Detached";
			this.Column_Detached.ReadOnly = true;
			this.Column_Detached.Resizable = DataGridViewTriState.False;
			this.Column_Detached.ToolTipText = Resources.Verify_Files_Column_Detached_ToolTipText;
			this.Column_Detached.Width = 25;
			// 
			// Column_FileSign
			// 
			this.Column_FileSign.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			this.Column_FileSign.HeaderText = Resources.Text_FilesAndSigns;
			this.Column_FileSign.Name = "Column_FileSign";
			this.Column_FileSign.ReadOnly = true;
			this.Column_FileSign.SortMode = DataGridViewColumnSortMode.NotSortable;
			this.Column_FileSign.ToolTipText = Resources.Text_FilesAndSigns2;
			// 
			// Column_CertificateStatus
			// 
			this.Column_CertificateStatus.ActiveLinkColor = Color.Blue;
			this.Column_CertificateStatus.HeaderText = Resources.Text_Certificate;
			this.Column_CertificateStatus.Name = "Column_CertificateStatus";
			this.Column_CertificateStatus.ReadOnly = true;
			this.Column_CertificateStatus.ToolTipText = Resources.Text_CertificateStatus;
			this.Column_CertificateStatus.TrackVisitedState = false;
			this.Column_CertificateStatus.VisitedLinkColor = Color.Blue;
			// 
			// Column_SignStatus
			// 
			this.Column_SignStatus.ActiveLinkColor = Color.Blue;
			this.Column_SignStatus.HeaderText = Resources.Text_Sign;
			this.Column_SignStatus.Name = "Column_SignStatus";
			this.Column_SignStatus.ReadOnly = true;
			this.Column_SignStatus.ToolTipText = Resources.Text_SignStatus;
			this.Column_SignStatus.TrackVisitedState = false;
			this.Column_SignStatus.VisitedLinkColor = Color.Blue;
			// 
			// checkBox_Check
			// 
			this.checkBox_Check.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.checkBox_Check.Location = new Point( 5, 370 );
			this.checkBox_Check.Name = "checkBox_Check";
			this.checkBox_Check.Size = new Size( 200, 25 );
			this.checkBox_Check.TabIndex = 2;
			this.checkBox_Check.Text = Resources.Text_AlwaysCheckCertificates;
			this.checkBox_Check.UseVisualStyleBackColor = true;
			this.checkBox_Check.Click += new EventHandler( this.checkBox_Check_Click );
			// 
			// groupBox_Info
			// 
			this.groupBox_Info.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.groupBox_Info.Controls.Add( this.textBox_Info );
			this.groupBox_Info.Location = new Point( 5, 270 );
			this.groupBox_Info.Name = "groupBox_Info";
			this.groupBox_Info.Size = new Size( 590, 90 );
			this.groupBox_Info.TabIndex = 1;
			this.groupBox_Info.TabStop = false;
			this.groupBox_Info.Text = Resources.Text_Information;
			// 
			// textBox_Info
			// 
			this.textBox_Info.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_Info.Location = new Point( 5, 20 );
			this.textBox_Info.Multiline = true;
			this.textBox_Info.Name = "textBox_Info";
			this.textBox_Info.ReadOnly = true;
			this.textBox_Info.ScrollBars = ScrollBars.Both;
			this.textBox_Info.Size = new Size( 580, 65 );
			this.textBox_Info.TabIndex = 0;
			// 
			// button_CheckAll
			// 
			this.button_CheckAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button_CheckAll.Location = new Point( 405, 370 );
			this.button_CheckAll.Name = "button_CheckAll";
			this.button_CheckAll.Size = new Size( 190, 23 );
			this.button_CheckAll.TabIndex = 4;
			this.button_CheckAll.Text = Resources.Text_CheckAllCertificates;
			this.button_CheckAll.UseVisualStyleBackColor = true;
			this.button_CheckAll.Click += new EventHandler( this.button_CheckAll_Click );
			// 
			// button_Check
			// 
			this.button_Check.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.button_Check.Location = new Point( 230, 370 );
			this.button_Check.Name = "button_Check";
			this.button_Check.Size = new Size( 170, 23 );
			this.button_Check.TabIndex = 3;
			this.button_Check.Text = Resources.Text_CheckCertificate;
			this.button_Check.UseVisualStyleBackColor = true;
			this.button_Check.Click += new EventHandler( this.button_Check_Click );
			// 
			// Verify_Certificates
			// 
			this.AutoScaleDimensions = new SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add( this.button_Check );
			this.Controls.Add( this.button_CheckAll );
			this.Controls.Add( this.checkBox_Check );
			this.Controls.Add( this.groupBox_Info );
			this.Controls.Add( this.dataGridView );
			this.Name = "CoSign_Signs";
			this.Padding = new Padding( 5 );
			this.Size = new Size( 600, 400 );
			( ( ISupportInitialize ) ( this.dataGridView ) ).EndInit( );
			this.groupBox_Info.ResumeLayout( false );
			this.groupBox_Info.PerformLayout( );
			this.ResumeLayout( false );
		}
	}
}
