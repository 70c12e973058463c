using System.Windows;
using System.Windows.Controls;

namespace FABAstyles
{
    /// <summary>
    /// A grid of star, Auto, star columns (horizontal) or rows, with Splitter1 placed in the middle one; the
    /// layouts add the splitters to Children themselves.
    /// </summary>
    public abstract class VELDELIASplitBase : Grid
    {
        protected readonly GridSplitter Splitter1;
        protected readonly GridSplitter Splitter2;

        protected VELDELIASplitBase(bool isHorizontal)
        {
            Splitter1 = NewSplitter(isHorizontal);
            Splitter2 = NewSplitter(isHorizontal);
            for (var i = 0; i < 3; i++)
            {
                var size = new GridLength(1, i == 1 ? GridUnitType.Auto : GridUnitType.Star);
                if (isHorizontal) ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                else RowDefinitions.Add(new RowDefinition { Height = size });
            }
            if (isHorizontal) SetColumn(Splitter1, 1);
            else SetRow(Splitter1, 1);
        }

        private static GridSplitter NewSplitter(bool isHorizontal) => isHorizontal
            ? new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Stretch }
            : new GridSplitter { Height = 5, HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Center };
    }
}
