/*
 * Drives a license activation dialog: on load it localizes captions and calls RegistrationUpdate,
 * which reads the persisted manual-activation flag and the LicManager license state to decide
 * which controls are visible, enabled or read-only. The Activate and Release buttons each show the
 * marquee bar, call LicManager, and then call RegistrationUpdate again, so the dialog always
 * reflects the new state. Each RegistrationUpdate ends by raising the static LicenseChanged event,
 * so subscribers hear of every load, activation and release from any instance.
 */
namespace MessageViewer.GUI {
  using MessageViewer.License;
  using System;

  /// <summary>
  /// Registration form
  /// </summary>
  public partial class RegistrationForm : DevExpress.XtraEditors.XtraForm {

    #region Public constructor

    /// <summary>
    /// Constructor
    /// </summary>
    public RegistrationForm() {
      this.InitializeComponent();
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Gets registration key
    /// </summary>
    public string RegistrationKey {
      // Stays null until the Activate button has been clicked at least once, and then holds the
      // trimmed key text.
      get { return _reg_key; }
    }

    #endregion

    #region Implementation of the RegistrationForm

    /// <summary>
    /// call this when license state is changed
    /// </summary>
    private void RegistrationUpdate() {
      // Uses the persisted setting, not the current checkbox state, so an unchecked manual mode
      // that was never activated is reset here.
      bool is_manual_activation = Context.Settings.ManualLicenseActivation;
      this.checkEditManualActivation.Checked = is_manual_activation;
      this.textEditPcKey.Properties.ReadOnly = !is_manual_activation;

      this.textEditPcKey.Visible = is_manual_activation;
      this.textEditPcId.Visible = is_manual_activation;
      this.labelControlMachineId.Visible = is_manual_activation;
      this.labelControlMachineKey.Visible = is_manual_activation;

      int days = LicManager.DaysLeft;

      this.simpleButtonRelease.Enabled = (LicManager.License == LicType.Permanent) && !is_manual_activation;
      this._bt_registration.Enabled = (LicManager.License != LicType.Permanent) | is_manual_activation;
      this._key_edit.Properties.ReadOnly = (LicManager.License == LicType.Permanent) && !is_manual_activation;
      // Overrides the ReadOnly value set a few lines above, so the final rule is read-only only
      // for a permanent license without manual mode.
      this.textEditPcKey.Properties.ReadOnly = (LicManager.License == LicType.Permanent) && !is_manual_activation;

      this.linkLabelBuy.Visible = LicManager.License != LicType.Permanent;

      if (LicManager.License == LicType.Permanent) {
        // registered version
        _key_edit.Text = LicManager.SerialKey;
        this.textEditPcKey.Text = LicManager.PcKey;
        this.label1.Text = "MessageViewer Lite 24 is activated";
        checkEditManualActivation.Visible = false;
      } else {
        // not_registered or trial version
        this.checkEditManualActivation.Visible = true;
        this._key_edit.Text = "";
        this.textEditPcKey.Text = "";

        if (LicType.Expired == LicManager.License) {
          this.label1.Text = "Trial period is over";
        } else {
          this.label1.Text = "Trial period, days left: " + System.Convert.ToString(days);
        }
      }
      // Recomputed after the key box is set, so the machine ID matches the stored serial for a
      // permanent license and an empty key otherwise.
      this.textEditPcId.Text = LicManager.LinkId(_key_edit.Text);

      // Static event, so handlers attached anywhere receive updates from every instance of this
      // form.
      if (LicenseChanged != null) LicenseChanged(this, new EventArgs());
    }

    private void simpleButton1_Click(object sender, EventArgs e) {
      this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      Close();
    }

    private void simpleButtonRelease_Click(object sender, EventArgs e) {

      this.progress.Show();
      this.progress.Refresh();
      // Lets the progress bar paint before the blocking Deactivate call runs on the UI thread.
      System.Windows.Forms.Application.DoEvents();

      try {
        LicManager.Deactivate();

        //Do not show the form when the current license is expired
        //Just close the form
        if (LicManager.License == LicType.Expired) {
          this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
          this.progress.Hide();
          this.Close();
          // Posts CheckActivation to the main form's message queue, so it runs after this handler
          // returns and the dialog has closed.
          Context.MainForm.BeginInvoke(new _DummyDelegate(Context.CheckActivation)); //show activation form
        }

      } catch (Exception ex) {
        DevExpress.XtraEditors.XtraMessageBox.Show(this,
          "License can not be released due to: \n" + ex.ToString(),
          "Release License Error");
      }

      this.progress.Hide();
      // Runs whether Deactivate succeeded or threw, so the controls match whatever state
      // LicManager now reports.
      RegistrationUpdate();


    }

    private void linkLabelBuy_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
      LicManager.OpenBuyNowURL();
    }

    private void RegistrationForm_Load(object sender, EventArgs e) {
      this.Text = LiteLocalizer.FormCaptionRegistration;

      this.groupControl2.Text = LiteLocalizer.TextRegDesc;

      this._lb_caption.Text = LiteLocalizer.TextRegSerKey;


      this._bt_registration.Text = LiteLocalizer.CtlTextActivate;
      this.simpleButton1.Text = LiteLocalizer.CtlTextClose;

      // Runs after the captions are set, so the status label and control states are filled in
      // before the form is first shown.
      RegistrationUpdate();

    }

    private void checkEditManualActivation_CheckedChanged(object sender, EventArgs e) {

      // Changes only what is shown; the setting itself is saved only after a successful
      // activation.
      bool is_manual = this.checkEditManualActivation.Checked;

      this.textEditPcKey.Properties.ReadOnly = !is_manual;
      this.textEditPcKey.Visible = is_manual;
      this.textEditPcId.Visible = is_manual;
      this.labelControlMachineId.Visible = is_manual;
      this.labelControlMachineKey.Visible = is_manual;
    }

    private void _bt_registration_Click(object sender, EventArgs e) {
      // key length is restricted
      if (_key_edit.Text.Length > 200) _key_edit.Text = _key_edit.Text.Substring(0, 199);
      // Keys longer than 200 characters are cut before trimming.
      _reg_key = _key_edit.Text.Trim();

      this.progress.Show();
      this.progress.Refresh();
      System.Windows.Forms.Application.DoEvents();


      try {
        bool is_activated = false;

        bool is_manual_activated = this.checkEditManualActivation.Checked;

        // Manual mode passes the typed machine key along with the serial; otherwise only the
        // serial is sent.
        if (is_manual_activated)
          is_activated = LicManager.Activate(_key_edit.Text, this.textEditPcKey.Text);
        else
          is_activated = LicManager.Activate(_key_edit.Text);

        // The manual flag is saved only on success, so a failed attempt leaves the previous mode
        // for the next RegistrationUpdate.
        if (is_activated) 
          Context.Settings.ManualLicenseActivation = is_manual_activated;

      } catch (Exception ex) {
        DevExpress.XtraEditors.XtraMessageBox.Show(this,
          "License code can not be activated due to: \n" + ex.ToString(),
          "Activation Error");
      }

      this.progress.Hide();
      RegistrationUpdate();
    }

    private void _key_edit_EditValueChanged(object sender, EventArgs e) {
      // Keeps the machine ID in step with each edit of the key, using the same LinkId call as
      // RegistrationUpdate.
      this.textEditPcId.Text = LicManager.LinkId(_key_edit.Text);
    }

    #endregion

    #region Data members

    /// <summary>
    /// Definition of the license change event
    /// </summary>
    public delegate void LicenseChangeHandler(object sender, EventArgs args);
    /// <summary>
    /// This event indicates that the license state was updated
    /// </summary>
    public static event LicenseChangeHandler LicenseChanged;

    /// <summary>
    /// Delegate used to run the activation check on the main form
    /// </summary>
    private delegate bool _DummyDelegate();

    /// <summary>
    /// store string after registration
    /// </summary>
    private string _reg_key = null;


    #endregion
  }
}
