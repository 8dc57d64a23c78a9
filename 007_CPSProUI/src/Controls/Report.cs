/*
 * Declares an empty internal Report class with a parameterless constructor.
 */
using System.IO.Packaging;
using System.Windows.Controls;
using System.Windows;

namespace CPSProUI.Controls
{
    class Report
    {
        public Report()
        {

        }
    }
}
