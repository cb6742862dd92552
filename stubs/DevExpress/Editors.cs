// Stand-in for DevExpress WinForms editors (DevExpress.XtraEditors, DevExpress.Utils, look and feel):
// each control is its Windows Forms counterpart with the members MessageViewer calls.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        /// <summary>
        /// This stub only stores the skin name and never applies it, whereas in DevExpress setting
        /// it reskins the application's controls.
        /// </summary>
        public string SkinName { get; set; }
    }

    /// <summary>Skins have no job here: the look and feel is only kept.</summary>
    public class DefaultLookAndFeel : Component
    {
        private readonly UserLookAndFeel _lookAndFeel = new UserLookAndFeel();
        public DefaultLookAndFeel(IContainer container) { container.Add(this); }
        public UserLookAndFeel LookAndFeel { get { return _lookAndFeel; } }
    }

    public static class LookAndFeelHelper
    {
        /// <summary>
        /// This stub has an empty body, whereas DevExpress notifies its controls that the default
        /// look and feel has changed.
        /// </summary>
        public static void ForceDefaultLookAndFeelChanged() { }
    }
}

namespace DevExpress.Skins
{
    public static class SkinManager
    {
        /// <summary>
        /// This stub does nothing here, whereas DevExpress turns on skinning of form title bars and
        /// borders.
        /// </summary>
        public static void EnableFormSkins() { }
    }
}

namespace DevExpress.Utils
{
    public class AppearanceObject
    {
        public Image Image { get; set; }
    }

    /// <summary>
    /// This stub's controller does nothing and does not affect any tool tip, unlike the DevExpress
    /// component.
    /// </summary>
    public class ToolTipController : Component
    {
        public ToolTipController(IContainer container) { container.Add(this); }
    }

    public class ToolTipItem
    {
        public string Text { get; set; }
    }

    public class ToolTipTitleItem : ToolTipItem { }

    public class SuperToolTipSetupArgs
    {
        private readonly ToolTipTitleItem _title = new ToolTipTitleItem();
        private readonly ToolTipItem _contents = new ToolTipItem();
        public ToolTipTitleItem Title { get { return _title; } }
        public ToolTipItem Contents { get { return _contents; } }
    }

    /// <summary>A tool tip's title and text, shown as the item's tool tip.</summary>
    public class SuperToolTip
    {
        public string Text { get; private set; }

        public void Setup(SuperToolTipSetupArgs args)
        {
            Text = string.IsNullOrEmpty(args.Contents.Text) ? args.Title.Text : args.Title.Text + Environment.NewLine + args.Contents.Text;
        }
    }

    public class LayoutUpgradeEventArgs : EventArgs
    {
        public LayoutUpgradeEventArgs(string previousVersion) { PreviousVersion = previousVersion; }
        public string PreviousVersion { get; private set; }
    }

    public delegate void LayoutUpgradeEventHandler(object sender, LayoutUpgradeEventArgs e);

    public struct PointFloat
    {
        public PointFloat(float x, float y) { X = x; Y = y; }
        public float X;
        public float Y;
    }
}

namespace DevExpress.XtraEditors
{
    public class FormIconOptions
    {
        private readonly Form _form;
        internal FormIconOptions(Form form) { _form = form; }
        public Icon Icon { get { return _form.Icon; } set { _form.Icon = value; } }
    }

    public class XtraForm : Form
    {
        private FormIconOptions _iconOptions;
        public FormIconOptions IconOptions { get { return _iconOptions ?? (_iconOptions = new FormIconOptions(this)); } }
    }

    public class XtraUserControl : UserControl { }

    public class PanelControl : Panel, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public enum LabelAutoSizeMode { None, Default, Horizontal, Vertical }

    public class LabelControl : Label
    {
        private readonly Utils.AppearanceObject _appearance = new Utils.AppearanceObject();
        public Utils.AppearanceObject Appearance { get { return _appearance; } }

        /// <summary>
        /// In this stub Horizontal and Vertical both become plain AutoSize and read back as
        /// Default, whereas DevExpress grows the label only in the chosen direction.
        /// </summary>
        public LabelAutoSizeMode AutoSizeMode
        {
            get { return AutoSize ? LabelAutoSizeMode.Default : LabelAutoSizeMode.None; }
            set { AutoSize = value != LabelAutoSizeMode.None; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_appearance.Image != null)
                e.Graphics.DrawImage(_appearance.Image, 0, 0);
            base.OnPaint(e);
        }
    }

    public class SimpleButtonImageOptions
    {
        private readonly Button _button;
        internal SimpleButtonImageOptions(Button button) { _button = button; }
        public Image Image { get { return _button.Image; } set { _button.Image = value; } }
    }

    public class SimpleButton : Button
    {
        private SimpleButtonImageOptions _imageOptions;
        public SimpleButtonImageOptions ImageOptions { get { return _imageOptions ?? (_imageOptions = new SimpleButtonImageOptions(this)); } }
    }

    /// <summary>Base of the editors: EditValue is the edited value, EditValueChanged tells of each change.</summary>
    public class BaseEdit : UserControl, ISupportInitialize
    {
        private object _editValue;

        public virtual object EditValue
        {
            get { return _editValue; }
            set
            {
                if (Equals(_editValue, value))
                    return;
                _editValue = value;
                OnEditValueChanged();
            }
        }

        public event EventHandler EditValueChanged;

        protected virtual void OnEditValueChanged()
        {
            if (EditValueChanged != null)
                EditValueChanged(this, EventArgs.Empty);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class TextEdit : BaseEdit
    {
        protected readonly TextBox Box;
        private readonly RepositoryItemTextEdit _properties;

        public TextEdit() : this(new RepositoryItemTextEdit(), false) { }

        protected TextEdit(RepositoryItemTextEdit properties, bool multiline)
        {
            _properties = properties;
            Box = new TextBox { Dock = DockStyle.Fill, Multiline = multiline };
            if (multiline)
                Box.ScrollBars = ScrollBars.Vertical;
            Box.TextChanged += delegate { base.EditValue = Box.Text; };
            _properties.ReadOnlyChanged += delegate { Box.ReadOnly = _properties.ReadOnly; };
            Controls.Add(Box);
            Height = 24;
        }

        public RepositoryItemTextEdit Properties { get { return _properties; } }

        public override object EditValue
        {
            get { return base.EditValue; }
            set { Box.Text = value == null ? string.Empty : value.ToString(); base.EditValue = value; }
        }

        [Browsable(true)]
        public override string Text { get { return Box == null ? base.Text : Box.Text; } set { EditValue = value; } }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit() : base(new RepositoryItemMemoEdit(), true) { }

        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }

        public string[] Lines { get { return Box.Lines; } set { Box.Lines = value; } }
    }

    public class CheckEdit : BaseEdit
    {
        private readonly CheckBox _box = new CheckBox { Dock = DockStyle.Fill };
        private readonly RepositoryItemCheckEdit _properties = new RepositoryItemCheckEdit();

        public CheckEdit()
        {
            _box.CheckedChanged += delegate
            {
                base.EditValue = _box.Checked;
                if (CheckedChanged != null)
                    CheckedChanged(this, EventArgs.Empty);
            };
            _properties.CaptionChanged += delegate { _box.Text = _properties.Caption; };
            Controls.Add(_box);
            Height = 24;
        }

        public RepositoryItemCheckEdit Properties { get { return _properties; } }

        public bool Checked { get { return _box.Checked; } set { _box.Checked = value; } }

        [Browsable(true)]
        public override string Text { get { return _box == null ? base.Text : _box.Text; } set { _box.Text = value; } }

        /// <summary>
        /// Here any value that is not a bool unchecks the box, whereas DevExpress maps values
        /// through the editor's ValueChecked and ValueUnchecked settings.
        /// </summary>
        public override object EditValue
        {
            get { return _box.Checked; }
            set { _box.Checked = value is bool && (bool)value; }
        }

        public event EventHandler CheckedChanged;
    }

    public class MarqueeProgressBarControl : BaseEdit
    {
        private readonly RepositoryItemMarqueeProgressBar _properties = new RepositoryItemMarqueeProgressBar();

        /// <summary>
        /// The Properties are never read in this stub; the bar always runs its marquee animation.
        /// </summary>
        public MarqueeProgressBarControl()
        {
            Controls.Add(new ProgressBar { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee });
        }

        public RepositoryItemMarqueeProgressBar Properties { get { return _properties; } }
    }

    /// <summary>The zoom slider of the status bar; EditValue is the slider's position.</summary>
    public class ZoomTrackBarControl : BaseEdit
    {
        private readonly TrackBar _bar = new TrackBar { Dock = DockStyle.Fill, TickStyle = TickStyle.None, AutoSize = false };

        public ZoomTrackBarControl(RepositoryItemZoomTrackBar properties)
        {
            _bar.Minimum = properties.Minimum;
            _bar.Maximum = Math.Max(properties.Minimum, properties.Maximum);
            _bar.ValueChanged += delegate { base.EditValue = _bar.Value; };
            Controls.Add(_bar);
        }

        public int Value { get { return _bar.Value; } set { _bar.Value = Math.Max(_bar.Minimum, Math.Min(_bar.Maximum, value)); } }

        public override object EditValue
        {
            get { return _bar.Value; }
            set
            {
                int position;
                if (value != null && int.TryParse(value.ToString(), out position))
                    Value = position;
            }
        }
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Every overload shows the standard Windows message box, whereas DevExpress shows its own
        /// skinned message form.
        /// </summary>
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption)
        {
            return MessageBox.Show(owner, text, caption);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple }

    public enum ButtonPredefines { Glyph, Combo, Ellipsis }

    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public ButtonPredefines Kind { get; private set; }
    }

    public class EditorButtonCollection : System.Collections.Generic.List<EditorButton> { }

    /// <summary>The items of a combo box; Changed tells the shown lists to refill.</summary>
    public class ComboBoxItemCollection : System.Collections.ObjectModel.Collection<object>
    {
        public event EventHandler Changed;

        private void _Changed()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); _Changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); _Changed(); }
        protected override void SetItem(int index, object item) { base.SetItem(index, item); _Changed(); }
        protected override void ClearItems() { base.ClearItems(); _Changed(); }
    }

    public enum StringId { CaptionError }

    /// <summary>The texts of the editors in English.</summary>
    public class Localizer
    {
        private static readonly Localizer _active = new Localizer();
        public static Localizer Active { get { return _active; } }

        /// <summary>
        /// Only CaptionError has text in this stub, and other ids return their enum name, whereas
        /// the DevExpress localizer gives text for every id.
        /// </summary>
        public string GetLocalizedString(StringId id)
        {
            switch (id)
            {
                case StringId.CaptionError:
                    return "Error";
                default:
                    return id.ToString();
            }
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings of an editor shown in a bar or a control.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public bool AutoHeight { get; set; }

        public event EventHandler EditValueChanged;
        public event System.Windows.Forms.KeyEventHandler KeyDown;

        internal void RaiseEditValueChanged(object editor)
        {
            if (EditValueChanged != null)
                EditValueChanged(editor, EventArgs.Empty);
        }

        internal void RaiseKeyDown(object editor, System.Windows.Forms.KeyEventArgs e)
        {
            if (KeyDown != null)
                KeyDown(editor, e);
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RepositoryItemCollection : System.Collections.Generic.List<RepositoryItem> { }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private bool _readOnly;
        internal event EventHandler ReadOnlyChanged;

        public bool ReadOnly
        {
            get { return _readOnly; }
            set
            {
                _readOnly = value;
                if (ReadOnlyChanged != null)
                    ReadOnlyChanged(this, EventArgs.Empty);
            }
        }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string _caption;
        internal event EventHandler CaptionChanged;

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                if (CaptionChanged != null)
                    CaptionChanged(this, EventArgs.Empty);
            }
        }
    }

    public class RepositoryItemMarqueeProgressBar : RepositoryItem { }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private readonly Controls.EditorButtonCollection _buttons = new Controls.EditorButtonCollection();
        public Controls.EditorButtonCollection Buttons { get { return _buttons; } }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        private readonly Controls.ComboBoxItemCollection _items = new Controls.ComboBoxItemCollection();
        public Controls.ComboBoxItemCollection Items { get { return _items; } }
        /// <summary>
        /// This is only stored in this stub, and the Buttons inherited from
        /// RepositoryItemButtonEdit are never shown by ComboBoxEdit.
        /// </summary>
        public bool ValidateOnEnterKey { get; set; }
    }

    /// <summary>
    /// These settings are stored only; this stub has no editor that uses them.
    /// </summary>
    public class RepositoryItemProgressBar : RepositoryItem
    {
        public bool PercentView { get; set; }
        public bool ShowTitle { get; set; }
        public int Step { get; set; }
    }

    public class RepositoryItemZoomTrackBar : RepositoryItem
    {
        public int Maximum { get; set; }
        public int Minimum { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A combo box editor; EditValue and Text are the typed or chosen text.</summary>
    public class ComboBoxEdit : BaseEdit
    {
        private readonly ComboBox _box = new ComboBox { Dock = DockStyle.Fill };

        public ComboBoxEdit(Repository.RepositoryItemComboBox properties)
        {
            if (properties != null)
            {
                _Fill(properties.Items);
                properties.Items.Changed += delegate { _Fill(properties.Items); };
            }
            _box.TextChanged += delegate { base.EditValue = _box.Text; };
            _box.KeyDown += delegate(object sender, KeyEventArgs e) { OnKeyDown(e); };
            _box.Enter += delegate { OnEnter(EventArgs.Empty); };
            Controls.Add(_box);
        }

        private void _Fill(System.Collections.Generic.IEnumerable<object> items)
        {
            string text = _box.Text;
            _box.Items.Clear();
            foreach (object item in items)
                _box.Items.Add(item);
            _box.Text = text;
        }

        public override object EditValue
        {
            get { return base.EditValue; }
            set { _box.Text = value == null ? string.Empty : value.ToString(); base.EditValue = value; }
        }

        public override string Text { get { return _box == null ? base.Text : _box.Text; } set { _box.Text = value; } }
    }
}
