// Stand-in for DevExpress XtraBars: the bar manager builds each bar as a Windows Forms strip (the main menu as a
// MenuStrip, tool bars as ToolStrips, the status bar as a StatusStrip) inside its dock controls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarCanDockStyle { All, Top, Bottom }
    public enum BarDockStyle { None, Top, Bottom }
    public enum BarItemLinkAlignment { Default, Left, Right }
    public enum BarItemPaintStyle { Standard, Caption, CaptionGlyph }
    public enum BarLinkUserDefines { None, PaintStyle, Width }
    public enum BarStaticItemSize { None, Content, Spring }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }

    public class BarShortcut
    {
        public BarShortcut(Keys key) { Key = key; }
        public Keys Key { get; private set; }
    }

    public class BarManagerCategory
    {
        public BarManagerCategory(string name, Guid guid) { Name = name; Guid = guid; }
        public string Name { get; private set; }
        public Guid Guid { get; private set; }
    }

    public class BarItemImageOptions
    {
        public Image Image { get; set; }
    }

    /// <summary>One entry of a bar or a menu: the item, and whether a separator stands before it.</summary>
    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) : this(item, false) { }
        public LinkPersistInfo(BarItem item, bool beginGroup) { Item = item; BeginGroup = beginGroup; }
        /// <summary>
        /// This stub ignores userDefine and paintStyle, so the link keeps its item's usual look,
        /// whereas DevExpress applies the given paint style to the link.
        /// </summary>
        public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, BarItemPaintStyle paintStyle) : this(item, false) { }
        /// <summary>
        /// Of these values, this stub keeps only beginGroup, and width when userDefine is Width;
        /// caption, visible and mostRecentlyUsed are dropped, whereas DevExpress applies the
        /// user-defined link settings.
        /// </summary>
        public LinkPersistInfo(BarLinkUserDefines userDefine, BarItem item, string caption, bool beginGroup, bool visible, bool mostRecentlyUsed, int width)
            : this(item, beginGroup)
        {
            if (userDefine == BarLinkUserDefines.Width)
                Width = width;
        }

        public BarItem Item { get; private set; }
        public bool BeginGroup { get; private set; }
        public int Width { get; private set; }
    }

    public class LinksInfo : List<LinkPersistInfo> { }

    /// <summary>
    /// These flags are only stored in this stub and no strip reads them, whereas DevExpress changes
    /// how the bar behaves and is drawn.
    /// </summary>
    public class BarOptions
    {
        public bool AllowQuickCustomization { get; set; }
        public bool DisableClose { get; set; }
        public bool DrawDragBorder { get; set; }
        public bool MultiLine { get; set; }
        public bool UseWholeRow { get; set; }
    }

    public class Bar : Component
    {
        private readonly LinksInfo _links = new LinksInfo();
        private readonly BarOptions _options = new BarOptions();
        private bool _visible = true;
        internal ToolStrip Strip;

        public string BarName { get; set; }
        public string Text { get; set; }
        public BarCanDockStyle CanDockStyle { get; set; }
        public int DockCol { get; set; }
        public int DockRow { get; set; }
        public BarDockStyle DockStyle { get; set; }
        public Point FloatLocation { get; set; }
        public Size FloatSize { get; set; }
        public LinksInfo LinksPersistInfo { get { return _links; } }
        public BarOptions OptionsBar { get { return _options; } }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                if (Strip != null)
                    Strip.Visible = value;
            }
        }

        /// <summary>Back to the bar as the designer made it.</summary>
        public void Reset()
        {
            // This stub only makes the bar visible again, whereas DevExpress also restores the
            // bar's links and dock position.
            Visible = true;
        }
    }

    public class Bars : List<Bar> { }
    public class BarItems : List<BarItem> { }
    public class BarManagerCategoryCollection : List<BarManagerCategory> { }
    public class BarDockControls : List<BarDockControl> { }

    /// <summary>The area of the form where the bars of one side are placed.</summary>
    public class BarDockControl : Panel
    {
        public BarManager Manager { get; set; }
    }

    public class BarItem : Component
    {
        private string _caption;
        private bool _enabled = true;
        private SuperToolTip _superTip;
        private readonly BarItemImageOptions _imageOptions = new BarItemImageOptions();
        internal readonly List<ToolStripItem> Views = new List<ToolStripItem>();

        public string Name { get; set; }
        public int Id { get; set; }
        public Guid CategoryGuid { get; set; }
        public BarShortcut ItemShortcut { get; set; }
        public BarItemImageOptions ImageOptions { get { return _imageOptions; } }
        public BarManager Manager { get; internal set; }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                foreach (ToolStripItem view in Views)
                    view.Text = value;
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                foreach (ToolStripItem view in Views)
                    view.Enabled = value;
            }
        }

        /// <summary>
        /// In this stub the tip is copied into the strip item's plain Windows Forms tool tip text
        /// on mouse hover, whereas DevExpress shows its own formatted tool tip window.
        /// </summary>
        public SuperToolTip SuperTip
        {
            get { return _superTip; }
            set { _superTip = value; }
        }

        public event ItemClickEventHandler ItemClick;

        public virtual void PerformClick()
        {
            if (ItemClick != null)
                ItemClick(this, new ItemClickEventArgs(this));
        }

        internal ToolStripItem CreateView(bool inMenu)
        {
            ToolStripItem view = CreateStripItem(inMenu);
            view.Text = Caption;
            view.Enabled = Enabled;
            if (_imageOptions.Image != null)
                view.Image = _imageOptions.Image;
            view.MouseHover += delegate { if (_superTip != null) view.ToolTipText = _superTip.Text; };
            Views.Add(view);
            return view;
        }

        protected virtual ToolStripItem CreateStripItem(bool inMenu)
        {
            ToolStripItem view = inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            if (inMenu && ItemShortcut != null)
                ((ToolStripMenuItem)view).ShortcutKeyDisplayString = new KeysConverter().ConvertToString(ItemShortcut.Key);
            view.Click += delegate { PerformClick(); };
            return view;
        }
    }

    public class BarButtonItem : BarItem { }

    /// <summary>A check item; items of one GroupIndex above zero are checked one at a time.</summary>
    public class BarCheckItem : BarItem
    {
        private bool _checked;

        public int GroupIndex { get; set; }

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                    return;
                if (value && GroupIndex > 0 && Manager != null)
                {
                    foreach (BarCheckItem other in Manager.Items.OfType<BarCheckItem>())
                        if (other != this && other.GroupIndex == GroupIndex)
                            other.Checked = false;
                }
                _checked = value;
                foreach (ToolStripItem view in Views)
                {
                    if (view is ToolStripMenuItem)
                        ((ToolStripMenuItem)view).Checked = value;
                    else if (view is ToolStripButton)
                        ((ToolStripButton)view).Checked = value;
                }
                if (CheckedChanged != null)
                    CheckedChanged(this, new ItemClickEventArgs(this));
            }
        }

        public event ItemClickEventHandler CheckedChanged;

        public override void PerformClick()
        {
            Checked = GroupIndex > 0 ? true : !Checked;
            base.PerformClick();
        }

        protected override ToolStripItem CreateStripItem(bool inMenu)
        {
            ToolStripItem view = base.CreateStripItem(inMenu);
            if (view is ToolStripMenuItem)
                ((ToolStripMenuItem)view).Checked = _checked;
            return view;
        }
    }

    public class BarSubItem : BarItem
    {
        private readonly LinksInfo _links = new LinksInfo();
        public LinksInfo LinksPersistInfo { get { return _links; } }

        protected override ToolStripItem CreateStripItem(bool inMenu)
        {
            ToolStripMenuItem view = new ToolStripMenuItem();
            foreach (LinkPersistInfo link in _links)
            {
                if (link.BeginGroup && view.DropDownItems.Count > 0)
                    view.DropDownItems.Add(new ToolStripSeparator());
                view.DropDownItems.Add(link.Item.CreateView(true));
            }
            return view;
        }
    }

    public class BarStaticItem : BarItem
    {
        /// <summary>
        /// This stub reads only AutoSize, with Spring filling the free status bar width; Border,
        /// Size and Width are stored but never used, unlike in DevExpress.
        /// </summary>
        public BarStaticItemSize AutoSize { get; set; }
        public DevExpress.XtraEditors.Controls.BorderStyles Border { get; set; }
        public Size Size { get; set; }
        public int Width { get; set; }

        protected override ToolStripItem CreateStripItem(bool inMenu)
        {
            ToolStripStatusLabel view = new ToolStripStatusLabel();
            view.Spring = AutoSize == BarStaticItemSize.Spring;
            view.TextAlign = ContentAlignment.MiddleLeft;
            return view;
        }
    }

    /// <summary>The link of an edit item while its editor is edited.</summary>
    public class BarEditItemLink
    {
        internal BarEditItemLink(BarEditItem item) { Item = item; }
        public BarEditItem Item { get; private set; }
        public object EditValue { get { return Item.EditValue; } set { Item.EditValue = value; } }
    }

    /// <summary>An item that shows the editor of its repository item in the bar.</summary>
    public class BarEditItem : BarItem
    {
        private object _editValue;
        private readonly List<BaseEdit> _editors = new List<BaseEdit>();

        public BarItemLinkAlignment Alignment { get; set; }
        public bool AutoFillWidth { get; set; }
        public RepositoryItem Edit { get; set; }
        public int EditWidth { get; set; }

        public object EditValue
        {
            get { return _editValue; }
            set
            {
                _editValue = value;
                foreach (BaseEdit editor in _editors)
                    editor.EditValue = value;
            }
        }

        internal int LinkWidth;

        protected override ToolStripItem CreateStripItem(bool inMenu)
        {
            BaseEdit editor;
            if (Edit is RepositoryItemZoomTrackBar)
                editor = new ZoomTrackBarControl((RepositoryItemZoomTrackBar)Edit);
            else
                editor = new ComboBoxEdit(Edit as RepositoryItemComboBox);
            editor.EditValue = _editValue;
            editor.Width = LinkWidth > 0 ? LinkWidth : (EditWidth > 0 ? EditWidth : 100);
            editor.Height = 22;
            BarEditItemLink link = new BarEditItemLink(this);
            editor.Enter += delegate { Manager.SetActive(editor, link); };
            editor.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                Manager.SetActive(editor, link);
                Edit.RaiseKeyDown(editor, e);
            };
            editor.EditValueChanged += delegate
            {
                Manager.SetActive(editor, link);
                _editValue = editor.EditValue;
                Edit.RaiseEditValueChanged(editor);
            };
            _editors.Add(editor);
            editor.MinimumSize = editor.Size;
            ToolStripControlHost host = new ToolStripControlHost(editor);
            if (Alignment == BarItemLinkAlignment.Right)
                host.Alignment = ToolStripItemAlignment.Right;
            return host;
        }
    }

    public class BarManager : Component, ISupportInitialize
    {
        private readonly Bars _bars = new Bars();
        private readonly BarItems _items = new BarItems();
        private readonly BarManagerCategoryCollection _categories = new BarManagerCategoryCollection();
        private readonly BarDockControls _dockControls = new BarDockControls();
        private readonly RepositoryItemCollection _repositoryItems = new RepositoryItemCollection();
        private ContainerControl _form;
        private BaseEdit _activeEditor;
        private BarEditItemLink _activeLink;

        public BarManager(IContainer container) { container.Add(this); }

        public Bars Bars { get { return _bars; } }
        public BarItems Items { get { return _items; } }
        public BarManagerCategoryCollection Categories { get { return _categories; } }
        public BarDockControls DockControls { get { return _dockControls; } }
        public RepositoryItemCollection RepositoryItems { get { return _repositoryItems; } }
        public Docking.DockManager DockManager { get; set; }
        public Bar MainMenu { get; set; }
        public Bar StatusBar { get; set; }
        public int MaxItemId { get; set; }
        public string LayoutVersion { get; set; }

        public BaseEdit ActiveEditor { get { return _activeEditor; } }
        public BarEditItemLink ActiveEditItemLink { get { return _activeLink; } }

        public event LayoutUpgradeEventHandler LayoutUpgrade;

        /// <summary>The form whose keys run the items' shortcuts.</summary>
        public ContainerControl Form
        {
            get { return _form; }
            set
            {
                _form = value;
                Form form = value as Form;
                if (form != null)
                {
                    form.KeyPreview = true;
                    form.KeyDown += _Form_KeyDown;
                }
            }
        }

        internal void SetActive(BaseEdit editor, BarEditItemLink link)
        {
            _activeEditor = editor;
            _activeLink = link;
        }

        /// <summary>The bars cannot be rearranged here, so there is nothing to customize.</summary>
        public void Customize() { }

        private void _Form_KeyDown(object sender, KeyEventArgs e)
        {
            foreach (BarItem item in _items)
            {
                if (item.ItemShortcut != null && item.ItemShortcut.Key == e.KeyData && item.Enabled)
                {
                    item.PerformClick();
                    e.Handled = true;
                    return;
                }
            }
        }

        void ISupportInitialize.BeginInit() { }

        /// <summary>Builds the bars once the designer has set them up.</summary>
        void ISupportInitialize.EndInit()
        {
            foreach (BarItem item in _items)
                item.Manager = this;
            foreach (BarDockControl dock in _dockControls)
            {
                BarDockStyle side = dock.Dock == DockStyle.Top ? BarDockStyle.Top : dock.Dock == DockStyle.Bottom ? BarDockStyle.Bottom : BarDockStyle.None;
                List<Bar> bars = _bars.Where(b => b.DockStyle == side && side != BarDockStyle.None)
                    .OrderByDescending(b => b == MainMenu ? -1 : b.DockRow).ToList();
                foreach (Bar bar in bars)
                {
                    bar.Strip = _CreateStrip(bar);
                    bar.Strip.Visible = bar.Visible;
                    dock.Controls.Add(bar.Strip);
                }
                if (side == BarDockStyle.None)
                    continue;
                BarDockControl sideDock = dock;
                EventHandler fit = delegate { _FitHeight(sideDock); };
                foreach (Bar bar in bars)
                {
                    bar.Strip.SizeChanged += fit;
                    bar.Strip.VisibleChanged += fit;
                }
                _FitHeight(dock);
            }
        }

        /// <summary>The dock control is as high as its shown bars.</summary>
        private static void _FitHeight(BarDockControl dock)
        {
            int height = 0;
            foreach (Control strip in dock.Controls)
                if (strip.Visible)
                    height += Math.Max(strip.Height, strip.PreferredSize.Height);
            dock.Height = height;
        }

        private ToolStrip _CreateStrip(Bar bar)
        {
            ToolStrip strip = bar == MainMenu ? new MenuStrip() : bar == StatusBar ? new StatusStrip() : new ToolStrip();
            strip.Dock = DockStyle.Top;
            strip.Text = bar.Text;
            if (bar == StatusBar)
                ((StatusStrip)strip).SizingGrip = false;
            foreach (LinkPersistInfo link in bar.LinksPersistInfo)
            {
                if (link.BeginGroup && strip.Items.Count > 0)
                    strip.Items.Add(new ToolStripSeparator());
                BarEditItem edit = link.Item as BarEditItem;
                if (edit != null)
                    edit.LinkWidth = link.Width;
                strip.Items.Add(link.Item.CreateView(bar == MainMenu));
            }
            return strip;
        }

        /// <summary>Writes which bars are shown, with the layout's version.</summary>
        public void SaveLayoutToXml(string xmlFile)
        {
            // This stub saves only each bar's name and visibility, whereas the DevExpress layout
            // also holds dock positions, links and item settings.
            new XElement("BarManagerLayout",
                new XAttribute("LayoutVersion", LayoutVersion ?? string.Empty),
                _bars.Select(b => new XElement("Bar", new XAttribute("Name", b.BarName ?? string.Empty), new XAttribute("Visible", b.Visible))))
                .Save(xmlFile);
        }

        /// <summary>Reads what SaveLayoutToXml wrote; a layout of another version raises LayoutUpgrade.</summary>
        public void RestoreLayoutFromXml(string xmlFile)
        {
            // This stub restores only visibility, matched by bar name, and raises LayoutUpgrade
            // after that visibility is applied.
            XElement layout = XElement.Load(xmlFile);
            foreach (XElement element in layout.Elements("Bar"))
            {
                Bar bar = _bars.FirstOrDefault(b => b.BarName == (string)element.Attribute("Name"));
                if (bar != null)
                    bar.Visible = (bool)element.Attribute("Visible");
            }
            string version = (string)layout.Attribute("LayoutVersion") ?? string.Empty;
            if (version != (LayoutVersion ?? string.Empty) && LayoutUpgrade != null)
                LayoutUpgrade(this, new LayoutUpgradeEventArgs(version));
        }
    }
}

namespace DevExpress.XtraBars.Docking
{
    public class DockPanelEventArgs : EventArgs { }

    public delegate void DockPanelEventHandler(object sender, DockPanelEventArgs e);

    /// <summary>The form has no dock panels, so none is ever closed.</summary>
    public class DockManager : Component, ISupportInitialize
    {
        private readonly System.Collections.Specialized.StringCollection _topZIndexControls = new System.Collections.Specialized.StringCollection();

        public DockManager(IContainer container) { container.Add(this); }

        public ContainerControl Form { get; set; }
        public BarManager MenuManager { get; set; }
        public System.Collections.Specialized.StringCollection TopZIndexControls { get { return _topZIndexControls; } }

        /// <summary>
        /// This stub discards handlers, so ClosedPanel is never raised, whereas DevExpress raises
        /// it after a dock panel is closed.
        /// </summary>
        public event DockPanelEventHandler ClosedPanel
        {
            add { }
            remove { }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
