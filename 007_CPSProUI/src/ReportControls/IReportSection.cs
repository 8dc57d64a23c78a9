/*
 * One report section: display titles, a description, an options flag, and content generation for
 * an OpenOffice text field.
 */
namespace CPSProUI.ReportControls
{
    using CPSProUI.Reporting;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    internal interface IReportSection
    {
        object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field);

        Boolean HasOptions { get; }

        String Title { get; }

        String ShortTitle { get; }

        string UserDescription { get; }
    }
}
