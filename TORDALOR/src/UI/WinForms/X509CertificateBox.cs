/*
 * A WinForms user control that shows one certificate from a Windows certificate store and, in
 * Select mode, lets the user pick one through a dialog, view it, or clear it. The chosen
 * certificate is kept in _cert and its thumbprint in _thumbprint. Setting Store, StoreLocation or
 * Thumbprint looks the certificate up again by thumbprint through FindCertificate. Setting
 * Certificate or pressing the clear button also raises CertificateChanged. UpdateView and
 * ClearView redraw the legend text, and they do nothing between BeginInit and EndInit or in the
 * designer, so EndInit must run to push the collected property values into the UI once. The status
 * text comes from building an X509Chain with revocation checks turned off.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Drawing;
using System.ComponentModel;

using TORDALOR.UI.WinForms.CertificateStore;
using TORDALOR.Crypto;
using Helper = TORDALOR.Crypto.Helper;

namespace TORDALOR.UI.WinForms
{
	/// <summary>
	/// Элемент интерфейса для просмотра выбора хранилище сертификатов.
	/// Позволяет просматривать или выбрать сертификат из хранилища.
	/// </summary>
	[DefaultProperty( "Mode" )]
	[DefaultEvent( "CertificateChanged" )]
	public class X509CertificateBox : UserControl, ISupportInitialize
	{
		#region public api

		/// <summary>
		/// Создает элемент.
		/// </summary>
		public X509CertificateBox()
		{
			// Must run first, because every following line uses controls that InitializeComponent
			// creates.
			InitializeComponent();

			captionGroupBox.Dock = DockStyle.Fill;
			// These defaults match the DefaultValue attributes on Mode, Store and StoreLocation,
			// so the designer leaves unchanged values out of the generated code.
			_thumbprint = string.Empty;
			_mode = X509CertificateBoxMode.Select;
			_store = X509CertificateBoxStore.My;
			_location = StoreLocation.CurrentUser;
			// The link label starts as the label shown in the view panel, and its designer
			// position is remembered so that a label swapped in later takes the same spot.
			_currentLabel = thumbprintLinkLabel;
			_locationForCurrentLable = _currentLabel.Location;

			// workaround для лейбла имени сертификата, который в режиме выбора
			// выводит имя владельца сертификата, а в режиме просмотра - отпечаток -
			// все форматы овладевания контролом страдают одним дефектом, - не
			// оставляют пользователю доступ к нативному конструктору контраола для
			// задания расташировки. и поэтому для пормального функционирования
			// контрола приходится так вот изворачиваться.
			viewModePanel.Controls.Remove( thumbprintLabel );

			//
			// toolStrip images.
			//
			viewButton.Image = UIImages.ViewImage;
			selectButton.Image = UIImages.SelectImage;
			clearButton.Image = UIImages.ClearImage;
			// workaround: for visual studio designer
			selectModeLayout.Dock = viewModePanel.Dock = DockStyle.Fill;

			toolStrip.Cursor = Cursors.Hand;
			toolStrip.Renderer = new X509CertificateBoxRenderer( this );

			// DesignMode is false inside a constructor and _initing is still false, so with no
			// certificate set this blanks the labels and replaces designer placeholder texts such
			// as "legendLabel" with the no-certificate text.
			SetupViewForMode();
			ClearView();
		}

		/// <summary>
		/// Свойства для локализации заголовка обрамляющего объекта <see cref="GroupBox"/>.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		[Category( "TORDALOR" )]
		[Description( "Caption" )]
		public string Caption
		{
			get
			{
				return captionGroupBox.Text;
			}

			set
			{
				captionGroupBox.Text = value;
			}
		}


		/// <summary>
		/// Свойство позволяет изменять шрифт заголовочного объекта <see cref="GroupBox"/>.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		[Category( "TORDALOR" )]
		[DefaultValue( typeof( Font ), "Microsoft Sans Serif; 8,25pt" )]
		[Description( "CaptionFont" )]
		public Font CaptionFont
		{
			get
			{
				return captionGroupBox.Font;
			}

			set
			{
				captionGroupBox.Font = value;
			}
		}


		/// <summary>
		/// Задает режим пользовательского интерфейса элемента.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		[Category( "TORDALOR" )]
		[Description( "Mode" )]
		[DefaultValue( typeof( X509CertificateBoxMode ), "Select" )]
		public X509CertificateBoxMode Mode
		{
			get
			{
				return _mode;
			}

			set
			{
				// The layout is reapplied only when the mode actually changes.
				if ( _mode != value )
				{
					_mode = value;
					SetupViewForMode();
				}
			}
		}


		/// <summary>
		/// Свойство возвращает выбранный пользователем сертификат.
		/// </summary>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[DefaultValue( null )]
		public X509Certificate2 Certificate
		{
			get
			{
				return _cert;
			}

			set
			{
				// Assigning the same value again raises no event.
				if ( value != _cert )
				{
					// The old value must be read before SetCertificateInternal overwrites _cert,
					// so that the event carries both values; the event is raised even during
					// initialization.
					X509Certificate2 old = _cert;
					SetCertificateInternal( value, true );
					OnCertificateChanged( new CertificateChangedEventArgs( old, value ) );
				}
			}
		}

		/// <summary>
		/// Свойство обеспечивает дизайн-тайм доступ к хранилищу в поиске сертификата.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		[Category( "TORDALOR" )]
		[Description( "Store" )]
		[DefaultValue( typeof( X509CertificateBoxStore ), "My" )]
		public X509CertificateBoxStore Store
		{
			get
			{
				return _store;
			}

			set
			{
				if ( value != _store )
				{
					_store = value;

					// During initialization the new store is only recorded, and EndInit does the
					// single lookup.
					if ( !IsInitOrDesignMode() )
					{
						SetCertificateInternal( FindCertificate(), false );
					}
				}
			}
		}


		/// <summary>
		/// Свойство обеспечивает дизайн-тайм доступ к размещению в поиске сертификата.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		[Category( "TORDALOR" )]
		[Description( "StoreLocation" )]
		[DefaultValue( typeof( StoreLocation ), "CurrentUser" )]
		public StoreLocation StoreLocation
		{
			get
			{
				return _location;
			}

			set
			{
				if ( value != _location )
				{
					_location = value;

					// Same deferral as Store: the lookup waits for EndInit while initializing or
					// in the designer.
					if ( !IsInitOrDesignMode() )
					{
						SetCertificateInternal( FindCertificate(), false );
					}
				}
			}
		}


		/// <summary>
		/// Свойство позволяет установить отпечаток текущего сертификата.
		/// </summary>
		/// <remarks>
		/// Если задается отпечаток несуществующего сертификата, то свойство 
		/// <see cref="Certificate"/> сбрасывается до <c>null</c>.
		/// </remarks>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[Browsable( false )]
		public string Thumbprint
		{
			get
			{
				return _thumbprint;
			}

			set
			{
				if ( value != _thumbprint )
				{
					_thumbprint = value;

					// With fromSetter false, a thumbprint that is not found leaves Certificate
					// null but keeps _thumbprint, so the legend still shows that thumbprint with a
					// not-found status.
					if ( !IsInitOrDesignMode() )
					{
						SetCertificateInternal( FindCertificate(), false );
					}
				}
			}
		}


		/// <summary>
		/// Генерируется когда пользователь выбирает сертификат, по отпечатку сертификата
		/// </summary>
		[Category( "TORDALOR" )]
		[Description( "CertificateChanged" )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		public event EventHandler<CertificateChangedEventArgs> CertificateChanged;

		/// <summary>
		/// Вызывает событие <see cref="CertificateChanged"/> передавая подписчикам аргумент <paramref name="e"/>.
		/// </summary>
		protected virtual void OnCertificateChanged( CertificateChangedEventArgs e )
		{
			if ( CertificateChanged != null )
			{
				CertificateChanged( this, e );
			}
		}


		/// <summary>
		/// Корректирует состояние <see cref="X509CertificateBox"/>. Устанавливает
		/// сертификат и перерисовывает внешний вид элемента.
		/// </summary>
		private void SetCertificateInternal( X509Certificate2 cert, bool fromSetter )
		{
			// No event is raised here. The Certificate setter raises one itself, but lookups
			// triggered by Store, StoreLocation, Thumbprint or EndInit change _cert silently.
			_cert = cert;

			if ( _cert == null )
			{
				// A null passed by a caller of the Certificate setter wipes the thumbprint and the
				// whole view; a null from a failed lookup keeps the thumbprint so the not-found
				// message can name it.
				if ( fromSetter )
				{
					// обнулять отпечаток только если это не результат
					// процесса инициализации установкой из вне
					_thumbprint = string.Empty;
					ClearView();
				}
				else
				{
					UpdateView();
				}
			}
			else
			{
				// Keeping _thumbprint in step with the certificate lets later Store or
				// StoreLocation changes search for the same certificate.
				_thumbprint = _cert.Thumbprint;
				UpdateView();
			}
		}

		#endregion

		#region internal engine

		/// <summary>
		/// Отпечаток выбранного пользователем сертификата.
		/// </summary>
		private string _thumbprint;

		/// <summary>
		/// Режим пользовательского интерфейса. Режим просмотра, выбора.
		/// </summary>
		private X509CertificateBoxMode _mode;

		/// <summary>
		/// Хранилище где необходимо искать сертификат.
		/// </summary>
		private X509CertificateBoxStore _store;

		/// <summary>
		/// Выбранный пользователем сертификат.
		/// </summary>
		private X509Certificate2 _cert;

		/// <summary>
		/// Размещение хранилище сертификатов.
		/// </summary>
		private StoreLocation _location;

		/// <summary>
		/// Флаг для отслеживания состояния полного подключения элемента.
		/// Позволяет избегать излишних расчетов при инициализации.
		/// </summary>
		private bool _initing;

		/// <summary>
		/// Указатель на текущий лейбл, отображающий имя сертификата.
		/// </summary>		
		private Label _currentLabel;

		/// <summary>
		/// Указатель на локацию метки отображающей имя сертификата.
		/// </summary>
		private Point _locationForCurrentLable;

		/// <summary>
		/// Проверяет, находится ли элемент в процессе инициализации или в режиме дизайнера.
		/// </summary>
		private bool IsInitOrDesignMode()
		{
			// DesignMode becomes true only once the control is sited in a designer, so the
			// _initing flag covers the earlier BeginInit/EndInit window.
			return _initing || DesignMode;
		}


		/// <summary>
		/// В зависимости от режима работы компонента выводит различный пользовательски
		/// интерфейс.
		/// </summary>
		private void SetupViewForMode()
		{
			// The select layout stays visible in every mode; SelectMode then strips the toolbar
			// down for non-Select modes.
			selectModeLayout.Show();
			SelectMode();

			// During initialization or in the designer only the layout is adjusted, and the labels
			// keep their current texts.
			if ( IsInitOrDesignMode() )
			{
				return;
			}

			if ( Certificate == null )
			{
				ClearView();
			}
			else
			{
				UpdateView();
			}
		}


		/// <summary>
		/// Корректирует пользовательский интерфейс в соответствии с состоянием
		/// текущего лейбла (метка отобращающая имя сертификата).
		/// </summary>
		private void SetCurrentLabel()
		{
			if ( Mode == X509CertificateBoxMode.Select )
			{
				return;
			}

			// Run mode uses the plain label and every other non-Select mode uses the link label;
			// if that label is already shown nothing changes.
			Label newCurrent = Mode == X509CertificateBoxMode.Run
							   ? thumbprintLabel
							   : thumbprintLinkLabel;

			if ( object.ReferenceEquals( newCurrent, _currentLabel ) )
			{
				return;
			}

			// The incoming label is placed at the stored position, so swapping labels does not
			// move the text.
			newCurrent.Location = new Point( _locationForCurrentLable.X,
											 _locationForCurrentLable.Y );

			viewModePanel.Controls.Remove( _currentLabel );
			_currentLabel = newCurrent;
			viewModePanel.Controls.Add( _currentLabel );
		}


		/// <summary>
		/// Приводит пользовательский интерфейс в исходное состояние. Очищает легенду
		/// и лейбла с отображенеим сертификата.
		/// </summary>
		private void ClearView()
		{
			// Skipped while initializing so designer values stay untouched; EndInit calls this
			// again afterwards.
			if ( IsInitOrDesignMode() )
			{
				return;
			}

			// Clearing a non-empty text raises TextChanged, and its handler switches the
			// background back to Window, so the background is not set here.
			briefLegendTextBox.Clear();
			legendLabel.Text = UIStrings.X509CertificateBox_NoCertificate;
			legendLabel.ForeColor =
			briefLegendTextBox.ForeColor = SystemColors.ControlText;
			viewButton.Enabled = false;
			// The view panel labels are only blanked here; the colours are reset because
			// UpdateView paints the legend red for invalid certificates.
			infoLabel.ForeColor = SystemColors.ControlText;

			// просто очистить форматирующие метки
			subjectNameLabel.Text =
			emailLabel.Text =
			thumbprintLabel.Text =
			thumbprintLinkLabel.Text =
			validFromLabel.Text =
			validToLabel.Text =
			infoLabel.Text = String.Empty;
		}


		/// <summary>
		/// Аппроксимирует пользовательский интерфейс под режим пользовательского выбора
		/// сертфикта.
		/// </summary>
		private void SelectMode()
		{
			// The view button works only when a certificate is present.
			viewButton.Enabled = !( null == Certificate );
			// Same rule as the TextChanged handler: the Info colour when there is text, otherwise
			// the Window colour.
			briefLegendTextBox.BackColor = briefLegendTextBox.Text.Length != 0
										 ? SystemColors.Info
										 : SystemColors.Window;

			// In Run and View modes only the view button remains, so the user can inspect the
			// certificate but cannot change it.
			if ( Mode != X509CertificateBoxMode.Select )
			{
				// Dock = None - в ToolStrip - не дает возможности изменять размер кнопок.
				toolStrip.Dock = DockStyle.Left;

				// The Contains checks make repeated calls on a stripped toolbar harmless.
				if ( toolStrip.Items.Contains( selectButton ) )
				{
					toolStrip.Items.Remove( selectButton );
				}

				if ( toolStrip.Items.Contains( clearButton ) )
				{
					toolStrip.Items.Remove( clearButton );
				}
			}
		}

		
		/// <summary>
		/// Перерисовывает пользовательский интерфейс в соответствии с состоянием
		/// базовых свойств.
		/// </summary>
		private void UpdateView()
		{
			if ( IsInitOrDesignMode() )
			{
				return;
			}

			bool valid;
			// valid stays false for a null certificate, and otherwise comes from chain building in
			// CertificateStatusLegend.
			legendLabel.Text = Legend( Certificate, out valid );
			briefLegendTextBox.Text = BriefLegend( Certificate );

			// Red marks both a missing certificate and one whose chain failed; for example, an
			// expired but found certificate gives valid false and red text.
			legendLabel.ForeColor = briefLegendTextBox.ForeColor = Certificate != null && valid != false
									  ? SystemColors.ControlText
									  : Color.Red;

			viewButton.Enabled = ! ( null == Certificate );
			// Called again so the view button and the text box background match the new
			// certificate.
			SelectMode();
		}


		/// <summary>
		/// Выбрасывает диалог выбора сертификата.
		/// </summary>
		private void SelectCertificate()
		{
			// Needed because ProcessCmdKey can reach this method through Enter or Space even after
			// the select button has been removed.
			if ( Mode != X509CertificateBoxMode.Select )
			{
				return;
			}

			X509Certificate2 selected = null;

			// The dialog's store type comes from Convert, so any store other than AddressBook or
			// My is shown as All.
			using ( CertificateStore.CertificateStore store =
							new CertificateStore.CertificateStore(
								Convert( Store ), false, true, null, null ) )
			{
				store.ShowSerialNumber = false;
				store.ShowThumbprint = true;
				// Only the first selected certificate is used.
				if ( DialogResult.OK == store.ShowDialog( ParentForm ) &&
					 store.SelectedCertificates != null &&
					 store.SelectedCertificates.Count > 0 )
				{
					selected = store.SelectedCertificates[0];
				}
			}

			// Cancelling the dialog, or closing it with nothing selected, leaves the current
			// certificate in place and raises no event.
			if ( selected != null )
			{
				// Goes through the property setter, so the thumbprint and view are updated and
				// CertificateChanged is raised.
				Certificate = selected;
			}
		}

		
		/// <summary>
		/// Выбрасывает стандартный диалог просмотра сертификата.
		/// </summary>
		private void ViewCertificate()
		{
			if ( Certificate == null )
			{
				return;
			}

			// Releases the tool strip's mouse capture before the modal certificate viewer opens.
			toolStrip.Capture = false;
			X509Certificate2UI.DisplayCertificate( Certificate, ParentForm.Handle );
		}


		/// <summary>
		/// Ищет сертификат в хранилище (по отпечатку).
		/// </summary>
		private X509Certificate2 FindCertificate()
		{
			X509Store store = null;
			try
			{
				// The store name is the enum member's name; for example, My opens the store named
				// "My" at the chosen location.
				store = new X509Store( Store.ToString(), StoreLocation );
				store.Open( OpenFlags.ReadOnly );
				// validOnly is false, so expired or untrusted certificates are still found and the
				// legend can report their status.
				X509Certificate2Collection certificates =
					store.Certificates.Find( X509FindType.FindByThumbprint,
											 Thumbprint, false );

				if ( certificates.Count > 0 )												 
				{
					return certificates[0];
				}
			}
			catch ( CryptographicException )
			{
			}
			catch ( System.Security.SecurityException )
			{
			}
			finally
			{
				// Runs also after the early return inside try, so the store is always closed.
				if ( store != null )
				{
					store.Close();
				}
			}

			return null;
		}


		/// <summary>
		/// Обеспечивает дополнительную информацию для пользователя к выбранному сертификату.
		/// </summary>
		private string Legend( X509Certificate2 cert, out bool valid )
		{
			// Starts as false so that the not-found path reports an invalid state.
			valid = false;

			StringBuilder legend = new StringBuilder();
			// The thumbprint line is always written, even when it is empty or no certificate
			// matched it.
			legend.AppendFormat( UIStrings.X509CertificateBox_Thumbprint, Thumbprint ).AppendLine();

			if ( cert == null )
			{
				// The not-found status names the store in localized form through LocalizeStore.
				legend.AppendFormat( UIStrings.X509CertificateBox_Status,
							 string.Format( UIStrings.X509CertificateBox_StatusNotFound,
											LocalizeStore() ) ).AppendLine();
			}
			else
			{
				legend.AppendFormat( UIStrings.X509CertificateBox_Status,
									 CertificateStatusLegend( cert, out valid ) );
			}

			return legend.ToString();
		}
		private string CertificateStatusLegend( X509Certificate2 cert, out bool valid )
		{
			valid = false;
			string legendCert;
			X509Chain chain;

			try
			{
				// Uses the machine chain context when the control looks in LocalMachine, and the
				// user context otherwise.
				chain = new X509Chain( StoreLocation == StoreLocation.LocalMachine );
				// Revocation is not checked, so building the chain needs no network access and
				// ignores revoked certificates.
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				valid = chain.Build( cert );

				if ( valid )
				{
					legendCert = string.Format(
						UIStrings.X509CertificateBox_StatusValid,
						cert.NotBefore.ToShortDateString(),
						cert.NotAfter.ToShortDateString() );
				}
				else
				{
					// When the chain fails, the cause shown is a guess: outside
					// NotBefore..NotAfter it is reported as expired, and anything else as a chain
					// fault.
					if ( DateTime.Now < cert.NotBefore || DateTime.Now > cert.NotAfter )
					{
						legendCert = UIStrings.X509CertificateBox_StatusExpired;
					}
					else
					{
						legendCert = UIStrings.X509CertificateBox_StatusChainBuildFault;
					}
				}

			}
			catch ( Exception x )
			{
				// Any exception from chain building becomes a status line with its message instead
				// of escaping to the UI.
				legendCert = string.Format(
					UIStrings.X509CertificateBox_StatusError,
					x.Message );
			}

			return legendCert;
		}


		/// <summary>
		/// Информация для краткого отображения в выбранном сертификате.
		/// Из субъекта и email если найдены.
		/// </summary>
		private static string BriefLegend( X509Certificate2 cert )
		{
			if ( cert == null )
			{
				return string.Empty;
			}

			List<string> summary = new List<string>();
			// The subject is parsed twice per component, once to test and once to add; empty parts
			// are left out.
			if ( !string.IsNullOrEmpty( Helper.GetFioFromNameComponent( cert.Subject ) ) )
			{
				summary.Add( Helper.GetFioFromNameComponent( cert.Subject ) );
			}

			if ( !string.IsNullOrEmpty( Helper.GetNameComponent( cert.Subject, "E" ) ) )
			{
				summary.Add( Helper.GetNameComponent( cert.Subject, "E" ) );
			}

			// Joined with a bare comma. With only an email found the result is that email alone,
			// and with neither it is an empty string.
			return string.Join(",", summary.ToArray() );
		}


		/// <summary>
		/// Преобразует хранилище элемента в тип хранилища диалога выбора сертификата.
		/// </summary>
		private static CertificateStore.CertificateStore.StoreType Convert( X509CertificateBoxStore store )
		{
			// Maps the control's store enum to the dialog's store type; every value except
			// AddressBook and My falls through to All.
			switch ( store )
			{
				case X509CertificateBoxStore.AddressBook:
					return CertificateStore.CertificateStore.StoreType.Public;
				case X509CertificateBoxStore.My:
					return CertificateStore.CertificateStore.StoreType.Private;
				default:
					return CertificateStore.CertificateStore.StoreType.All;
			}
		}


		/// <summary>
		/// Выбрасывает стандартный диалог просмотра сертификата из <see cref="CertificateStore"/>.
		/// </summary>
		private void ViewCertificate( object sender, EventArgs e )
		{
			ViewCertificate();
		}


		/// <summary>
		/// Выбрасывает стандартный диалог выбора сертификата из <see cref="CertificateStore"/>.
		/// </summary>
		private void SelectButton_Click( object sender, EventArgs e )
		{
			SelectCertificate();
		}


		/// <summary>
		/// Обрабатывает нажатие кнопки, по очистке выбора сертификата.
		/// </summary>
		private void ClearButton_Click( object sender, EventArgs e )
		{
			// Works like setting Certificate to null, but it raises the event every time, even
			// when no certificate was set, in which case both values are null.
			X509Certificate2 oldCertificate = Certificate;
			_cert = null;
			_thumbprint = string.Empty;
			ClearView();
			viewButton.Enabled = false;
			OnCertificateChanged( new CertificateChangedEventArgs( oldCertificate, null ) );
		}


		/// <summary>
		/// Возвращает локализованное имя хранилища сертификатов.
		/// </summary>
		private string LocalizeStore()
		{
			return Crypt32Util.FindLocalizedName( Store.ToString() );
		}


		#region Overriding

		/// <summary>
		/// Открывает выбор сертификата по нажатию Enter или пробела в поле краткого описания.
		/// </summary>
		protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
		{
			bool handled = false;

			// Only while the read-only brief text box has focus do Enter and Space open the select
			// dialog; outside Select mode the key is still consumed, but nothing opens.
			if ( briefLegendTextBox.Focused )
			{
				if ( keyData == Keys.Return ||
					 keyData == Keys.Space )
				{
					handled = true;
					SelectButton_Click( this, EventArgs.Empty );
				}
			}

			// Handled keys are kept from the base processing; all others pass on.
			return handled || base.ProcessCmdKey( ref msg, keyData );
		}

		#endregion
		#region ISupportInitialize implementation

		/// <summary>
		/// Сообщает элементу что пользовательский элемент выходит в режим инициализации.
		/// </summary>
		public void BeginInit()
		{
			// From here until EndInit, property setters only store values, without lookups or
			// redraws.
			_initing = true;
		}


		/// <summary>
		/// Сообщает элементу что загрузка дизайн-тайм конфигурации, процесс инициализации
		/// закончен. Портирует состояние свойств в пользовательский интерфейс.
		/// </summary>
		public void EndInit()
		{
			_initing = false;
			// Three cases: a certificate assigned during init is drawn as is; otherwise a stored
			// thumbprint triggers one lookup; otherwise the view is blanked.
			if ( Certificate == null )
			{
				if ( !string.IsNullOrEmpty(Thumbprint) )
				{
					// A lookup that finds nothing keeps the thumbprint and shows the not-found
					// legend in red.
					SetCertificateInternal( FindCertificate(), false );
				}
				else
				{
					ClearView();
				}
			}
			else
			{
				UpdateView();
			}
		}

		#endregion
		#region Common events

		/// <summary>
		/// Обработчик изменения текста краткого описания сертификата. Корректирует
		/// описательный текст.
		/// </summary>
		private void briefLegendTextBox_TextChanged( object sender, EventArgs e )
		{
			// Keeps the background in step with the text, including the change caused by Clear in
			// ClearView.
			briefLegendTextBox.BackColor = briefLegendTextBox.Text.Length != 0
										 ? SystemColors.Info
										 : SystemColors.Window;
		}

		#endregion
		#endregion

		#region public api extender

		/// <summary>
		/// Удаляет кнопку "очистить" из представления <see cref="X509CertificateBox"/>.
		/// </summary>
		public void RemoveClearButton()
		{
			// Works in any mode; SelectMode also removes this button for non-Select modes.
			toolStrip.Items.Remove( clearButton );
		}
		#endregion

		#region code from DesignWindow.Designer.cs

		/// <summary>
		/// Контейнер компонентов элемента.
		/// </summary>
		private IContainer components = null;

		/// <inheritdoc/>
		protected override void Dispose( bool disposing )
		{
			// Only the designer container is disposed here; child controls are disposed by the
			// base class.
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Метод, содержимое которого нужно изменить в соответствии с кодом, созданным в режиме конструктора форм.
		/// </summary>
		private void InitializeComponent()
		{
            this.viewModePanel = new System.Windows.Forms.Panel();
            this.thumbprintLinkLabel = new System.Windows.Forms.LinkLabel();
            this.subjectNameHintLabel = new System.Windows.Forms.Label();
            this.subjectNameLabel = new System.Windows.Forms.Label();
            this.emailHintLabel = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.thumbprintHintLabel = new System.Windows.Forms.Label();
            this.validFromHintLabel = new System.Windows.Forms.Label();
            this.validToHintLabel = new System.Windows.Forms.Label();
            this.thumbprintLabel = new System.Windows.Forms.Label();
            this.validFromLabel = new System.Windows.Forms.Label();
            this.validToLabel = new System.Windows.Forms.Label();
            this.infoLabel = new System.Windows.Forms.Label();
            this.captionGroupBox = new System.Windows.Forms.GroupBox();
            this.selectModeLayout = new System.Windows.Forms.TableLayoutPanel();
            this.briefLegendTextBox = new System.Windows.Forms.TextBox();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.selectButton = new System.Windows.Forms.ToolStripButton();
            this.viewButton = new System.Windows.Forms.ToolStripButton();
            this.clearButton = new System.Windows.Forms.ToolStripButton();
            this.legendLabel = new System.Windows.Forms.Label();
            this.viewModePanel.SuspendLayout();
            this.captionGroupBox.SuspendLayout();
            this.selectModeLayout.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // viewModePanel
            // 
            this.viewModePanel.Controls.Add(this.thumbprintLinkLabel);
            this.viewModePanel.Controls.Add(this.subjectNameHintLabel);
            this.viewModePanel.Controls.Add(this.subjectNameLabel);
            this.viewModePanel.Controls.Add(this.emailHintLabel);
            this.viewModePanel.Controls.Add(this.emailLabel);
            this.viewModePanel.Controls.Add(this.thumbprintHintLabel);
            this.viewModePanel.Controls.Add(this.validFromHintLabel);
            this.viewModePanel.Controls.Add(this.validToHintLabel);
            this.viewModePanel.Controls.Add(this.thumbprintLabel);
            this.viewModePanel.Controls.Add(this.validFromLabel);
            this.viewModePanel.Controls.Add(this.validToLabel);
            this.viewModePanel.Controls.Add(this.infoLabel);
            this.viewModePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.viewModePanel.Location = new System.Drawing.Point(5, 18);
            this.viewModePanel.Margin = new System.Windows.Forms.Padding(0);
            this.viewModePanel.Name = "viewModePanel";
            this.viewModePanel.Size = new System.Drawing.Size(535, 67);
            this.viewModePanel.TabIndex = 1;
            // 
            // thumbprintLinkLabel
            // 
            this.thumbprintLinkLabel.AutoSize = true;
            this.thumbprintLinkLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.thumbprintLinkLabel.Location = new System.Drawing.Point(76, 15);
            this.thumbprintLinkLabel.Name = "thumbprintLinkLabel";
            this.thumbprintLinkLabel.Size = new System.Drawing.Size(102, 13);
            this.thumbprintLinkLabel.TabIndex = 11;
            this.thumbprintLinkLabel.TabStop = true;
            this.thumbprintLinkLabel.Text = "thumbprintLinkLabel";
            this.thumbprintLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ViewCertificate);
            // 
            // subjectNameHintLabel
            // 
            this.subjectNameHintLabel.AutoSize = true;
            this.subjectNameHintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.subjectNameHintLabel.Location = new System.Drawing.Point(0, 0);
            this.subjectNameHintLabel.Margin = new System.Windows.Forms.Padding(0);
            this.subjectNameHintLabel.Name = "subjectNameHintLabel";
            this.subjectNameHintLabel.Size = new System.Drawing.Size(60, 13);
            this.subjectNameHintLabel.TabIndex = 0;
            this.subjectNameHintLabel.Text = "Субъект:";
            // 
            // subjectNameLabel
            // 
            this.subjectNameLabel.AutoSize = true;
            this.subjectNameLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.subjectNameLabel.Location = new System.Drawing.Point(73, 0);
            this.subjectNameLabel.Margin = new System.Windows.Forms.Padding(0);
            this.subjectNameLabel.Name = "subjectNameLabel";
            this.subjectNameLabel.Size = new System.Drawing.Size(95, 13);
            this.subjectNameLabel.TabIndex = 1;
            this.subjectNameLabel.Text = "subjectNameLabel";
            // 
            // emailHintLabel
            // 
            this.emailHintLabel.AutoSize = true;
            this.emailHintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.emailHintLabel.Location = new System.Drawing.Point(183, 0);
            this.emailHintLabel.Margin = new System.Windows.Forms.Padding(0);
            this.emailHintLabel.Name = "emailHintLabel";
            this.emailHintLabel.Size = new System.Drawing.Size(41, 13);
            this.emailHintLabel.TabIndex = 2;
            this.emailHintLabel.Text = "Email:";
            // 
            // emailLabel
            // 
            this.emailLabel.AutoSize = true;
            this.emailLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.emailLabel.Location = new System.Drawing.Point(221, 0);
            this.emailLabel.Margin = new System.Windows.Forms.Padding(0);
            this.emailLabel.Name = "emailLabel";
            this.emailLabel.Size = new System.Drawing.Size(87, 13);
            this.emailLabel.TabIndex = 3;
            this.emailLabel.Text = "ownerEmailLabel";
            // 
            // thumbprintHintLabel
            // 
            this.thumbprintHintLabel.AutoSize = true;
            this.thumbprintHintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.thumbprintHintLabel.Location = new System.Drawing.Point(0, 15);
            this.thumbprintHintLabel.Margin = new System.Windows.Forms.Padding(0);
            this.thumbprintHintLabel.Name = "thumbprintHintLabel";
            this.thumbprintHintLabel.Size = new System.Drawing.Size(73, 13);
            this.thumbprintHintLabel.TabIndex = 4;
            this.thumbprintHintLabel.Text = "Отпечаток:";
            // 
            // validFromHintLabel
            // 
            this.validFromHintLabel.AutoSize = true;
            this.validFromHintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.validFromHintLabel.Location = new System.Drawing.Point(0, 30);
            this.validFromHintLabel.Margin = new System.Windows.Forms.Padding(0);
            this.validFromHintLabel.Name = "validFromHintLabel";
            this.validFromHintLabel.Size = new System.Drawing.Size(103, 13);
            this.validFromHintLabel.TabIndex = 6;
            this.validFromHintLabel.Text = "Действителен с";
            // 
            // validToHintLabel
            // 
            this.validToHintLabel.AutoSize = true;
            this.validToHintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.validToHintLabel.Location = new System.Drawing.Point(160, 30);
            this.validToHintLabel.Margin = new System.Windows.Forms.Padding(0);
            this.validToHintLabel.Name = "validToHintLabel";
            this.validToHintLabel.Size = new System.Drawing.Size(21, 13);
            this.validToHintLabel.TabIndex = 9;
            this.validToHintLabel.Text = "по";
            // 
            // thumbprintLabel
            // 
            this.thumbprintLabel.AutoSize = true;
            this.thumbprintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.thumbprintLabel.Location = new System.Drawing.Point(183, 15);
            this.thumbprintLabel.Margin = new System.Windows.Forms.Padding(0);
            this.thumbprintLabel.Name = "thumbprintLabel";
            this.thumbprintLabel.Size = new System.Drawing.Size(82, 13);
            this.thumbprintLabel.TabIndex = 5;
            this.thumbprintLabel.Text = "thumbprintLabel";
            // 
            // validFromLabel
            // 
            this.validFromLabel.AutoSize = true;
            this.validFromLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.validFromLabel.Location = new System.Drawing.Point(101, 30);
            this.validFromLabel.Margin = new System.Windows.Forms.Padding(0);
            this.validFromLabel.Name = "validFromLabel";
            this.validFromLabel.Size = new System.Drawing.Size(78, 13);
            this.validFromLabel.TabIndex = 7;
            this.validFromLabel.Text = "validFromLabel";
            // 
            // validToLabel
            // 
            this.validToLabel.AutoSize = true;
            this.validToLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.validToLabel.Location = new System.Drawing.Point(179, 30);
            this.validToLabel.Margin = new System.Windows.Forms.Padding(0);
            this.validToLabel.Name = "validToLabel";
            this.validToLabel.Size = new System.Drawing.Size(68, 13);
            this.validToLabel.TabIndex = 8;
            this.validToLabel.Text = "validToLabel";
            // 
            // infoLabel
            // 
            this.infoLabel.AutoSize = true;
            this.infoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.infoLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.infoLabel.Location = new System.Drawing.Point(0, 43);
            this.infoLabel.Margin = new System.Windows.Forms.Padding(0);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.infoLabel.Size = new System.Drawing.Size(87, 15);
            this.infoLabel.TabIndex = 10;
            this.infoLabel.Text = "validInfoLabel";
            // 
            // captionGroupBox
            // 
            this.captionGroupBox.Controls.Add(this.selectModeLayout);
            this.captionGroupBox.Controls.Add(this.viewModePanel);
            this.captionGroupBox.Location = new System.Drawing.Point(0, 0);
            this.captionGroupBox.Name = "captionGroupBox";
            this.captionGroupBox.Padding = new System.Windows.Forms.Padding(5);
            this.captionGroupBox.Size = new System.Drawing.Size(545, 278);
            this.captionGroupBox.TabIndex = 0;
            this.captionGroupBox.TabStop = false;
            this.captionGroupBox.Text = "captionGroupBox";
            // 
            // selectModeLayout
            // 
            this.selectModeLayout.ColumnCount = 2;
            this.selectModeLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.selectModeLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.selectModeLayout.Controls.Add(this.briefLegendTextBox, 0, 0);
            this.selectModeLayout.Controls.Add(this.toolStrip, 1, 0);
            this.selectModeLayout.Controls.Add(this.legendLabel, 0, 1);
            this.selectModeLayout.Dock = System.Windows.Forms.DockStyle.Top;
            this.selectModeLayout.Location = new System.Drawing.Point(5, 85);
            this.selectModeLayout.Margin = new System.Windows.Forms.Padding(0);
            this.selectModeLayout.Name = "selectModeLayout";
            this.selectModeLayout.RowCount = 2;
            this.selectModeLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.selectModeLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.selectModeLayout.Size = new System.Drawing.Size(535, 59);
            this.selectModeLayout.TabIndex = 2;
            // 
            // briefLegendTextBox
            // 
            this.briefLegendTextBox.BackColor = System.Drawing.SystemColors.Info;
            this.briefLegendTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.briefLegendTextBox.Location = new System.Drawing.Point(1, 1);
            this.briefLegendTextBox.Margin = new System.Windows.Forms.Padding(1);
            this.briefLegendTextBox.Name = "briefLegendTextBox";
            this.briefLegendTextBox.ReadOnly = true;
            this.briefLegendTextBox.Size = new System.Drawing.Size(460, 20);
            this.briefLegendTextBox.TabIndex = 0;
            this.briefLegendTextBox.WordWrap = false;
            this.briefLegendTextBox.TextChanged += new System.EventHandler(this.briefLegendTextBox_TextChanged);
            // 
            // toolStrip
            // 
            this.toolStrip.AutoSize = false;
            this.toolStrip.CanOverflow = false;
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectButton,
            this.viewButton,
            this.clearButton});
            this.toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this.toolStrip.Location = new System.Drawing.Point(463, 1);
            this.toolStrip.Margin = new System.Windows.Forms.Padding(1);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Padding = new System.Windows.Forms.Padding(0);
            this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip.Size = new System.Drawing.Size(71, 22);
            this.toolStrip.TabIndex = 1;
            // 
            // selectButton
            // 
            this.selectButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.selectButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.selectButton.Name = "selectButton";
            this.selectButton.Size = new System.Drawing.Size(23, 4);
            this.selectButton.Text = "Выбрать сертификат";
            this.selectButton.Click += new System.EventHandler(this.SelectButton_Click);
            // 
            // viewButton
            // 
            this.viewButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.viewButton.Enabled = false;
            this.viewButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.viewButton.Name = "viewButton";
            this.viewButton.Size = new System.Drawing.Size(23, 4);
            this.viewButton.ToolTipText = "Просмотреть сертификат";
            this.viewButton.Click += new System.EventHandler(this.ViewCertificate);
            // 
            // clearButton
            // 
            this.clearButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.clearButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(23, 4);
            this.clearButton.Text = "Очистить";
            this.clearButton.Click += new System.EventHandler(this.ClearButton_Click);
            // 
            // legendLabel
            // 
            this.legendLabel.BackColor = System.Drawing.Color.Transparent;
            this.selectModeLayout.SetColumnSpan(this.legendLabel, 2);
            this.legendLabel.Cursor = System.Windows.Forms.Cursors.Default;
            this.legendLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.legendLabel.Location = new System.Drawing.Point(1, 25);
            this.legendLabel.Margin = new System.Windows.Forms.Padding(1);
            this.legendLabel.Name = "legendLabel";
            this.legendLabel.Size = new System.Drawing.Size(533, 25);
            this.legendLabel.TabIndex = 2;
            this.legendLabel.Text = "legendLabel";
            // 
            // X509CertificateBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.captionGroupBox);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "X509CertificateBox";
            this.Size = new System.Drawing.Size(579, 306);
            this.viewModePanel.ResumeLayout(false);
            this.viewModePanel.PerformLayout();
            this.captionGroupBox.ResumeLayout(false);
            this.selectModeLayout.ResumeLayout(false);
            this.selectModeLayout.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion


		/// <summary>
		/// Панель для режима run/view.
		/// </summary>
		private Panel viewModePanel;
        
		private Label subjectNameHintLabel;
		private Label subjectNameLabel;
		private Label emailHintLabel;
		private Label emailLabel;
		private Label thumbprintHintLabel;
		private Label validFromHintLabel;
		private Label validToHintLabel;
		/// <summary>
		/// The constructor takes this label out of the view panel, so it shows only when
		/// SetCurrentLabel adds it back for Run mode.
		/// </summary>
		private Label thumbprintLabel;
		private Label validFromLabel;
		private Label validToLabel;
        private Label infoLabel;
		private GroupBox captionGroupBox;
        private TableLayoutPanel selectModeLayout;
        private ToolStrip toolStrip;
        private ToolStripButton selectButton;
        /// <summary>
        /// Starts disabled and is enabled only while Certificate is not null.
        /// </summary>
        private ToolStripButton viewButton;
        private ToolStripButton clearButton;
        /// <summary>
        /// Read-only; it shows the BriefLegend summary and takes Enter or Space to start selection.
        /// </summary>
        private TextBox briefLegendTextBox;
        private Label legendLabel;
        /// <summary>
        /// Clicking it opens the same certificate viewer as the view button.
        /// </summary>
        private LinkLabel thumbprintLinkLabel;
		#endregion
	}
}
