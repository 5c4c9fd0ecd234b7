// Stand-in for the VSTO runtime's ribbon (Microsoft.Office.Tools.Ribbon, host): plain classes that
// hold what the add-in sets, with collections that set Parent on Add, and Perform* methods through
// which the host raises Load / Close and a user clicks a control.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using Microsoft.Office.Core;

namespace Microsoft.Office.Tools.Ribbon
{
    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public class RibbonControlEventArgs : EventArgs
    {
    }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public enum RibbonControlIdType
    {
        Office,
        Custom
    }

    public class RibbonControlId
    {
        public RibbonControlIdType ControlIdType { get; set; }
        public string OfficeId { get; set; }
    }

    public class RibbonComponent
    {
        public string Name { get; set; }
        public RibbonComponent Parent { get; internal set; }
    }

    /// <summary>A list whose Add makes the owner the parent of the added component.</summary>
    public class RibbonComponentCollection<T> : Collection<T> where T : RibbonComponent
    {
        private readonly RibbonComponent owner;

        internal RibbonComponentCollection(RibbonComponent owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class RibbonControl : RibbonComponent
    {
        public string Label { get; set; }
        public bool Enabled { get; set; } = true;
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public RibbonControlSize ControlSize { get; set; }
        public Image Image { get; set; }
        public string OfficeImageId { get; set; }
        public bool ShowImage { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>A user clicks the control</summary>
        public virtual void PerformClick()
        {
            Click?.Invoke(this, new RibbonControlEventArgs());
        }
    }

    public class RibbonToggleButton : RibbonButton
    {
        public bool Checked { get; set; }

        public override void PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
        }
    }

    public class RibbonCheckBox : RibbonControl
    {
        public bool Checked { get; set; }
        public event RibbonControlEventHandler Click;

        /// <summary>A user clicks the check box, which toggles it</summary>
        public void PerformClick()
        {
            Checked = !Checked;
            Click?.Invoke(this, new RibbonControlEventArgs());
        }
    }

    public class RibbonDropDownItem : RibbonComponent
    {
        public string Label { get; set; }
        public string OfficeImageId { get; set; }
    }

    public class RibbonDropDown : RibbonControl
    {
        private RibbonDropDownItem selectedItem;

        public RibbonDropDown()
        {
            Items = new RibbonComponentCollection<RibbonDropDownItem>(this);
        }

        public RibbonComponentCollection<RibbonDropDownItem> Items { get; }
        public string SizeString { get; set; }
        public event RibbonControlEventHandler SelectionChanged;

        /// <summary>The selected item: the first one until another is set</summary>
        public RibbonDropDownItem SelectedItem
        {
            get { return selectedItem ?? (Items.Count > 0 ? Items[0] : null); }
            set { selectedItem = value; }
        }

        public int SelectedItemIndex
        {
            get { return SelectedItem == null ? -1 : Items.IndexOf(SelectedItem); }
            set { selectedItem = Items[value]; }
        }

        /// <summary>A user picks an item</summary>
        public void PerformSelect(int index)
        {
            SelectedItemIndex = index;
            SelectionChanged?.Invoke(this, new RibbonControlEventArgs());
        }
    }

    public class RibbonDialogLauncher : RibbonComponent
    {
        public string ScreenTip { get; set; }
        public string SuperTip { get; set; }
    }

    public class RibbonGroup : RibbonComponent
    {
        public RibbonGroup()
        {
            Items = new RibbonComponentCollection<RibbonControl>(this);
        }

        public string Label { get; set; }
        public RibbonComponentCollection<RibbonControl> Items { get; }
        public RibbonDialogLauncher DialogLauncher { get; set; }
        public event RibbonControlEventHandler DialogLauncherClick;

        /// <summary>A user clicks the group's dialog launcher; the group is the sender</summary>
        public void PerformDialogLauncherClick()
        {
            DialogLauncherClick?.Invoke(this, new RibbonControlEventArgs());
        }
    }

    public class RibbonTab : RibbonComponent
    {
        public RibbonTab()
        {
            Groups = new RibbonComponentCollection<RibbonGroup>(this);
        }

        public string Label { get; set; }
        public RibbonControlId ControlId { get; } = new RibbonControlId();
        public RibbonComponentCollection<RibbonGroup> Groups { get; }
    }

    /// <summary>Makes the ribbon's components</summary>
    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() { return new RibbonTab(); }
        public RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }
        public RibbonButton CreateRibbonButton() { return new RibbonButton(); }
        public RibbonToggleButton CreateRibbonToggleButton() { return new RibbonToggleButton(); }
        public RibbonCheckBox CreateRibbonCheckBox() { return new RibbonCheckBox(); }
        public RibbonDropDown CreateRibbonDropDown() { return new RibbonDropDown(); }
        public RibbonDropDownItem CreateRibbonDropDownItem() { return new RibbonDropDownItem(); }
        public RibbonDialogLauncher CreateRibbonDialogLauncher() { return new RibbonDialogLauncher(); }
    }

    public class RibbonBase : RibbonComponent, IDisposable
    {
        public RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            Tabs = new RibbonComponentCollection<RibbonTab>(this);
        }

        public RibbonFactory Factory { get; }
        public RibbonComponentCollection<RibbonTab> Tabs { get; }
        public string RibbonType { get; set; }
        public event RibbonUIEventHandler Load;
        public event EventHandler Close;

        /// <summary>
        /// SuspendLayout and ResumeLayout do nothing in this stub, whereas in VSTO they pause and
        /// then resume the ribbon's layout logic while its controls are being added.
        /// </summary>
        public void SuspendLayout() { }
        public void ResumeLayout(bool performLayout) { }

        /// <summary>The host has loaded the ribbon</summary>
        public void PerformLoad()
        {
            Load?.Invoke(this, new RibbonUIEventArgs());
        }

        /// <summary>The host closes the ribbon</summary>
        public void PerformClose()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas VSTO's ribbon releases its resources here.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
