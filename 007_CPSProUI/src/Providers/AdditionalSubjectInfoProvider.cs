/*
 * Plain holder for a title, a list of string choices and the selected item; nothing here links or
 * checks them.
 */
using System;
using System.Collections.Generic;


namespace CPSProUI.Providers
{
    public class AdditionalSubjectInfoProvider
    {
        public AdditionalSubjectInfoProvider()
        {
        }

        public string Title { get; set; }
        public List<String> Choices { get; set; }
        public string SelectedItem { get; set; }
    }
}
