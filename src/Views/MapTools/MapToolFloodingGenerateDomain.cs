/*
 * A one-shot tool that, when clicked, builds the computational domain from the current definition.
 * It makes an unstructured mesh from the mesh definition's arc points, or otherwise a grid from
 * the grid definition. Mesh generation runs on a background task and its result is applied on the
 * UI thread, while grid generation runs synchronously. Both paths store the result in the flooding
 * data container and reset the matching map layers, reporting failures in message boxes.
 */
using System;
using LANNOLOR.Welrilio.MapView.Interface;
using LANNOLOR.Flooding.Interface.DataModule;
using System.Windows.Forms;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using System.Threading.Tasks;
using System.Threading;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// MapToolFloodingGenerateDomain
    /// </summary>
    class MapToolFloodingGenerateDomain : MapToolBase
    {
        #region Overrides

        /// <summary>
        /// Type of the tool
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.GenerateDomain; }
        }

        /// <summary>
        /// Clicked
        /// </summary>
        protected override void OnClicked()
        {
            // The current tool is disabled before generating, and button checks are cleared
            // afterwards; in the mesh case this happens while the task is still running.
            DisableCurrentTool();
            GenerateMesh();
            UpdateButtonsCheck(false);
        }
        /// <summary>
        /// For a grid, the extent needs positive width and height. For example, Easting 100 to 200
        /// with Northing 50 and UpperRightNorthing 50 gives false, because the height is zero.
        /// </summary>
        protected override bool IsEnable()
        {
            bool bRet = false;
                        
            if(floodingService.FloodingDataContainer.Domain2DType == Domain2DType.UnstructuredMesh)
            {
                bRet = floodingService.FloodingDataContainer.MdfContainer.MeshDefinition.ArcPoints.Count> 0;
            }
            else
            {
                IGridDefinition gridDef = floodingService.FloodingDataContainer.GridContainer.GridDefinition;
                bRet = (gridDef.Easting < gridDef.UpperRightEasting && gridDef.Northing < gridDef.UpperRightNorthing);
            }
            return base.IsEnable() && bRet;
        }

        #endregion

        /// <summary>
        /// Generate mesh
        /// </summary>
        private void GenerateMesh()
        {
            var floodingData = floodingService.FloodingDataContainer;
            var floodingMng = floodingService.FloodingManager;
            if (floodingData.Domain2DType == Domain2DType.UnstructuredMesh)
            {
                var meshDef = floodingData.MdfContainer.MeshDefinition;
                // The guard also covers a null definition. On failure it clears any stored mesh
                // and resets the mesh and boundary map layers.
                if (meshDef == null || meshDef.ArcPoints.Count == 0)
                {
                    MessageBox.Show("The mesh definition is invalid.", "Mesh generation failed", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    floodingData.MdfContainer.MeshTopoData = null;
                    floodingService.ResetMapMesh();
                    floodingService.ResetMapMeshBoundaries();
                    return;
                }

                // The task is created unstarted, so both continuations are attached before Start
                // is called.
                Task<IMeshTopoData> task = new Task<IMeshTopoData>(()=>{ return floodingMng.MeshGenerator.GenerateMesh(meshDef);});
                // This continuation runs whatever the outcome, on the UI thread, so the map and message
                // box are touched from the thread that owns them.
                task.ContinueWith((Task<IMeshTopoData> dTask) => {try
                {
                    // Result rethrows a failure as an AggregateException, which is caught below. A
                    // null result is stored as is and the map is reset, with no message.
                    var meshData = dTask.Result;
                    if (meshData != null)
                    {
                        // Smoothing is applied only to a non-null mesh, before it is stored.
                        meshData.Smooth(6);
                    }
                    floodingData.MdfContainer.MeshTopoData = meshData;

                    floodingService.ResetMapMesh();
                    floodingService.ResetMapMeshBoundaries();
                }
                catch (Exception ex)
                {
                    // For an AggregateException the inner exception's message is shown, since that
                    // holds the generator's own error.
                    MessageBox.Show(MapToolBase.MapCtrl, (ex is AggregateException && ex.InnerException != null) ? ex.InnerException.Message : ex.Message, "Mesh generation failed", MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                task.ContinueWith((Task<IMeshTopoData> dTask) => { }, TaskContinuationOptions.None);
                // Generation begins only here, after the UI-thread continuation is registered.
                task.Start();
            }
            else //Grid
            {
                IGridDefinition gridDef = floodingData.GridContainer.GridDefinition;
                try
                {
                    // The flag passed to MakeGrid is true only for the FlexibleMesh domain type.
                    IGridTopoData grid = gridDef.MakeGrid(floodingData.Domain2DType == Domain2DType.FlexibleMesh);
                    // A null grid shows a message, but null is still stored and the map reset, so
                    // an invalid definition clears the previous grid.
                    if (grid == null)
                    {
                        MessageBox.Show("The grid definition is invalid.", "Grid generation failed", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    }

                    floodingData.GridContainer.GridTopoData = grid;

                    floodingService.ResetMapGrid();
                }
                catch (Exception ex)
                {
                    // If MakeGrid throws, GridTopoData keeps its earlier value and the map is not
                    // reset.
                    MessageBox.Show(ex.Message, "Grid generation failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
