/*
 * Test window that feeds question lists to a hosted question editor. One button assigns a new
 * empty provider; the other loads a fixed template file from the user's Documents folder and
 * assigns it. Assigning QuestionList runs the editor's property-changed handler, which binds the
 * editor and sequence listing once the template is applied. Load failures are shown in message
 * boxes rather than thrown.
 */
using System.Windows;
using CPSProUI.QuestionEditor.Model;

namespace CPSProUI.QuestionEditor.Test
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
   public partial class MainWindow : Window
   {
      private QuestionListProvider _provider;
      private string[] items = new string[] { "Hello", "World" };
      private int items_index;

      public MainWindow()
      {
         InitializeComponent();
      }

      protected override void OnInitialized(System.EventArgs e)
      {
         base.OnInitialized(e);
      }

      private void btnA_Click(object sender, RoutedEventArgs e)
      {
         // Each click replaces the current list with a fresh provider, and the editor's change
         // handler moves its active sequence index from -1 to 0.
         theQuestionEditor.QuestionList = new QuestionListProvider();
      }

      private void btnB_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            string filePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            filePath = System.IO.Path.Combine(filePath, @"Prinonia\CPS\templates\SPOT.ques");
            // A null result is reported as an XML parse error, while exceptions thrown by Load are
            // caught below and shown with their message.
            _provider = QuestionListProvider.Load(filePath, false);
            // Make sure we got a result
            if (_provider != null)
            {
               theQuestionEditor.QuestionList = _provider;
            }
            else
            {
               MessageBox.Show("There was an error parsing the XML data..");
            }
         }
         catch (System.Exception ex)
         {
            MessageBox.Show("There was an error loading the Question List.\r\n\r\n" + ex.Message);
         }
      }
   }
}
