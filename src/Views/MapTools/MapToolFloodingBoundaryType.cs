/*
 * Holds the 2D boundary type picked in the toolbar and keeps the toolbar selectors showing it. The
 * chosen type lives in a static field, so every instance and any code reading BoundaryType see the
 * same value, starting at SourceDischarge. A change in a ToolStrip or DevExpress selector updates
 * that field and copies the choice to the other bound controls. If the Add2DBoundary tool is the
 * current one, it is then reactivated so it picks up the new type. UpdateOptions shows or hides
 * the Closed choice in the DevExpress list.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using LANNOLOR.Flooding.Interface.DataModule;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.SmartParts;
using Component = System.ComponentModel.Component;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    class MapToolFloodingBoundaryType : MapToolNoClickBase
    {
        #region Static Variables
        static Boundary2DType _boundaryType = Boundary2DType.SourceDischarge;
        /// <summary>
        /// Set only when a BarEditItem is bound; until then UpdateOptions does nothing.
        /// </summary>
        private RepositoryItemComboBox _bndTypeRepository;
        static readonly MapToolManager.MyComboBoxItem _closedTypeOption = new MapToolManager.MyComboBoxItem(Boundary2DType.Closed, "Closed");
        static readonly MapToolManager.MyComboBoxItem _defaultOption = new MapToolManager.MyComboBoxItem(Boundary2DType.SourceDischarge, "Discharge");
        /// <summary>
        /// The Closed option is a shared instance so UpdateOptions can find and remove the same
        /// object it added.
        /// </summary>
        static readonly object[] _Options = {
                                                _defaultOption,
                                                new MapToolManager.MyComboBoxItem(Boundary2DType.SourceSurfaceElevation, "Water Level"),
                                                new MapToolManager.MyComboBoxItem(Boundary2DType.SourceQHRelation, "Q/H relation"),
                                                new MapToolManager.MyComboBoxItem(Boundary2DType.PointSource, "Point source"),
                                                new MapToolManager.MyComboBoxItem(Boundary2DType.DistributedSource, "Distributed source"),
                                                _closedTypeOption,
                                            };
        #endregion

        #region Public Static Variables
        internal static Boundary2DType BoundaryType
        {
            get
            {
                return _boundaryType;
            }
        }
        internal static object DefaultOption
        {
            get { return _defaultOption; }
        }

        internal static object[] Options
        {
            get 
            {
                return _Options;                
            }
        }
        #endregion

        #region Properties
        public override MapToolType ToolType
        {
            get { return MapToolType.Bnd2DDefType; }
        }
        #endregion

        internal void UpdateOptions(bool bFm)
        {
            if (_closedTypeOption == null || _bndTypeRepository == null)
                return;
            
            // When bFm is true Closed is appended if absent, otherwise it is removed if present;
            // the Contains checks keep repeated calls from adding it twice.
            if(bFm)
            {
                if (!_bndTypeRepository.Items.Contains(_closedTypeOption))
                    _bndTypeRepository.Items.Add(_closedTypeOption);
            }
            else
            {
                if (_bndTypeRepository.Items.Contains(_closedTypeOption))
                    _bndTypeRepository.Items.Remove(_closedTypeOption);
            }
        }

        #region Binding Controls
        [CommandHandler(CommandConstants.BindingControlEvent)]
        internal override void BindingControlEvent(Component control)
        {
            //ToolStripComboBox
            if (control is ToolStripComboBox)
                (control as ToolStripComboBox).SelectedIndexChanged += OnBoundaryType_Changed;
                //DevExpress BarEditItem
            else if (control is BarEditItem)
            {
                // Keeps the editor's item list so UpdateOptions can change it later; the last
                // BarEditItem bound is the one kept.
                _bndTypeRepository = (RepositoryItemComboBox) (control as BarEditItem).Edit;
                (control as BarEditItem).EditValueChanged += OnBoundaryType_Changed;
            }

            base.BindingControlEvent(control);
        }
        #endregion

        #region Event Handler
        void OnBoundaryType_Changed(object sender, EventArgs e)
        {
            var barEditItem = sender as BarEditItem;
            if (barEditItem != null)
            {
                var selectedOption = (MapToolManager.MyComboBoxItem) barEditItem.EditValue;
                // Each option's Id holds its Boundary2DType, so the chosen item converts straight
                // to the stored type.
                _boundaryType = (Boundary2DType) selectedOption.Id;

                foreach (var ctrl in BindingControls)
                {
                    var cmb = ctrl as ToolStripComboBox;
                    if (cmb != null)
                        cmb.Text = selectedOption.Id.ToString();
                }
            }
            else
            {
                var cmb = sender as ToolStripComboBox;
                if (cmb != null)
                {
                    // Here the type is the selected index cast to Boundary2DType, so the box's
                    // item order has to match the enum's numeric values.
                    _boundaryType = (Boundary2DType)cmb.SelectedIndex;

                    foreach (var ctrl in BindingControls)
                    {
                        var barItem = ctrl as BarEditItem;
                        if (null != barItem)
                        {
                            // Detaching first stops the EditValue assignment from re-entering this
                            // handler; the loop sets the option whose Id equals the new type.
                            barItem.EditValueChanged -= OnBoundaryType_Changed;
                            foreach (MapToolManager.MyComboBoxItem option in _Options)
                                if ((Boundary2DType)option.Id == _boundaryType)
                                    barItem.EditValue = option;
                            barItem.EditValueChanged += OnBoundaryType_Changed;
                        }
                    }
                }
            }

            // if current tool is Add2DBoundary, relaunch tool command to relaunch tool mode
            var add2DBndTool = MapPresenter.MapToolManager.GetMapTool(MapToolType.Add2DBoundary);
            // Other current tools are left running; only Add2DBoundary is restarted.
            if (CurrentTool == add2DBndTool)
                ActivateCurrentTool();
        }
        #endregion
    }
}
