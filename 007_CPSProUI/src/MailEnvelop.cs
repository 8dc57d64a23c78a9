/*
 * Plain data holder for one mail envelope: id, date, sender, subject, an unread flag and an
 * integer count field.
 */
namespace CPSProUI
{
//#####################################################################################
/// <summary> Base Class for Envelope</summary> 
//#####################################################################################

    public class MailEnvelop
	{
		public string id;
		public System.DateTime date;
		public string from;
		public string subject;
		public bool unread;
		public int atts;
	}
}
