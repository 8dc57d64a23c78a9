using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using CPSProUI.QuestionEditor.Model;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// The question grid of one question list: a row per question of Model, with the ID, label,
    /// type, answer and text columns. Any committed cell edit marks the grid dirty.
    /// </summary>
    public class Editor : DataGridEditorBase
    {
        public Editor()
        {
            AutoGenerateColumns = false;
            CanUserAddRows = false;
            SelectionMode = DataGridSelectionMode.Extended;
            foreach (var column in new[] { nameof(Question.ID), nameof(Question.Label), nameof(Question.Type), nameof(Question.Answer), nameof(Question.Text) })
            {
                Columns.Add(new DataGridTextColumn
                {
                    Header = column,
                    Binding = new Binding(column) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus },
                    Width = column == nameof(Question.Text) ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto
                });
            }
            SetBinding(ItemsSourceProperty, new Binding("Model.Questions") { Source = this });
            CellEditEnding += (s, e) => { if (e.EditAction == DataGridEditAction.Commit) IsDirty = true; };
        }

        /// <summary>
        /// Pastes the clipboard's text as new questions, one per line; a line with tabs fills
        /// label, type, answer and text in that order (as copied from a spreadsheet).
        /// </summary>
        public void doPaste()
        {
            if (Model == null || !System.Windows.Clipboard.ContainsText()) return;
            foreach (var line in System.Windows.Clipboard.GetText().Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                var cells = line.Split('\t');
                var question = Model.AddNewQuestion();
                if (cells.Length == 1) { question.Text = cells[0]; continue; }
                question.Label = cells[0];
                question.Type = cells[1];
                if (cells.Length > 2) question.Answer = cells[2];
                if (cells.Length > 3) question.Text = cells[3];
            }
            IsDirty = true;
        }

        /// <summary>Commits the cell and row being edited, so the model holds what the grid shows.</summary>
        public void CommitEdits()
        {
            CommitEdit(DataGridEditingUnit.Cell, true);
            CommitEdit(DataGridEditingUnit.Row, true);
        }
    }
}
