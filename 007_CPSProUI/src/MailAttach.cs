/*
 * Plain data holder for one mail attachment, with its position, path and name as public fields.
 */
using System.Windows.Controls;

namespace CPSProUI
{
//#####################################################################################
/// <summary> Base Class for Attachs</summary> 
//#####################################################################################

public class MailAttach
{
public int position;
public string path;
public string name;
}
}
