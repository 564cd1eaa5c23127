/*
 * Captures a drawing shape together with the cell area it covers and its placement type at
 * construction time, which the shape-moving code in CellRect later reads to restore placements and
 * reposition shapes.
 */
#region Using Directives

using Aspose.Cells;
using Aspose.Cells.Drawing;

#endregion

namespace Garvovex.Cells.Wrapper
{
    public struct AsposeShapeInfo
        {
            readonly private Aspose.Cells.Drawing.Shape _shape;
            readonly private CellRect _cellArea;
            readonly private PlacementType _placementType;
            /// <summary>
            /// The area and placement are read once here, so later changes to the shape do not
            /// update them, while Shape still refers to the live object.
            /// </summary>
            public AsposeShapeInfo(Aspose.Cells.Drawing.Shape s)
            {
                _shape = s;
                _cellArea = new CellRect(s);
                _placementType = s.Placement;
            }

            /// <summary>
            /// L'area di celle occupata dallo shape 
            /// </summary>
            public CellRect CellArea
            {
                get
                {
                    return _cellArea;
                }
            }
            /// <summary>
            /// Il tipo di allocazione dello Shape
            /// </summary>
            public PlacementType PlacementType
            {
                get
                {
                    return _placementType;
                }
            }
            /// <summary>
            /// Lo shape 
            /// </summary>
            public Aspose.Cells.Drawing.Shape Shape
            {
                get
                {
                    return _shape;
                }
            }
        }
    }
