/*
 * A WPF user control that keeps Dot and PointDot elements on a canvas, with a horizontal line at
 * half its height. Its properties size the canvas, turn LeftPosition into a frame index, and
 * gather each dot type sorted by Frame1. ClearList removes both dot types from the canvas.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
namespace TimelineEditor
{
public partial class DotsContainer : UserControl
{
    #region Fields

    private double _LeftPosition;
    private double _RightPosition;

    #endregion Fields

    #region Constructors

    public DotsContainer()
    {
        InitializeComponent();
    }

    #endregion Constructors

    #region Properties

    public double xWidth
    {
        get { return DotsContainerCanvas.Width; }
        set { DotsContainerCanvas.Width = value; }
    }

    public double xHeight
    {
        get { return DotsContainerCanvas.Height; }
        set
        {
            DotsContainerCanvas.Height = value;
            // Re-centres the line whenever the height is set through this property.
            HorizontalLine.Y1 = HorizontalLine.Y2 = DotsContainerCanvas.Height / 2;
        }
    }

    public int Frame
    {
        get
        {
            // Adds half the canvas height, divides by one division and truncates: LeftPosition 95,
            // height 20, OneDivision 10 gives 105 / 10 = 10.5, so frame 10.
            return ((int)((LeftPosition + (DotsContainerCanvas.Height / 2)) / Settings.OneDivision));
        }
    }

    public double LeftPosition
    {
        get { return _LeftPosition; }
        set { _LeftPosition = value; }
    }
    public double RightPosition
    {
        get { return _RightPosition; }
        set { _RightPosition = value; }
    }

    public List<PointDot> PointDotsList
    {
        get
        {
            List<PointDot> lP = new List<PointDot>();
            foreach (UIElement pElement in DotsContainerCanvas.Children)
            {
                // Exact type match, so subclasses of PointDot are left out.
                if (pElement.GetType() == typeof(PointDot))
                    lP.Add((PointDot)pElement);
            }
            // Dots with equal Frame1 may come back in any order, since List.Sort is not stable.
            lP.Sort(delegate(PointDot p1, PointDot p2)
            {
                return p1.Frame1.CompareTo(p2.Frame1);
            });
            return lP;
        }
    }

    public List<Dot> DotsList
    {
        get
        {
            List<Dot> lD = new List<Dot>();
            foreach (UIElement pElement in DotsContainerCanvas.Children)
            {
                if (pElement.GetType() == typeof(Dot))
                    lD.Add((Dot)pElement);
            }
            lD.Sort(delegate(Dot p1, Dot p2)
            {
                return p1.Frame1.CompareTo(p2.Frame1);
            });
            return lD;
        }
    }

    #endregion Properties

    #region Methods

    public void ClearList()
    {
        int pCount = PointDotsList.Count;
        // PointDotsList is rebuilt from the canvas on each access and shrinks after each removal.
        // Counting down keeps i - 1 within the current list.
        for (int i = pCount; i > 0; i--)
        {
            PointDot pDot = PointDotsList[i - 1];
            DotsContainerCanvas.Children.Remove(pDot);
        }
        pCount = DotsList.Count;
        for (int i = pCount; i > 0; i--)
        {
            Dot pDot = DotsList[i - 1];
            DotsContainerCanvas.Children.Remove(pDot);
        }
    }

    #endregion Methods
}
}
