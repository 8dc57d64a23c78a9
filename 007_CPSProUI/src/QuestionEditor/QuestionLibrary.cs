/*
 * Keeps one in-memory question library, loaded from QuestionsLibrary.xml in the common app data
 * folder, and runs text searches against it on a thread-pool thread. The static constructor loads
 * and sorts the library, and calling Init triggers it. Callers push search requests with DoLookup;
 * while Enabled is true, a background loop takes the newest request, drops older ones, and passes
 * the matches to that request's callback. AddQuestion and DeleteQuestion change the list and save
 * it at once, and work on the list, as well as reads and writes of Enabled, locks on the library
 * object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using System.Text.RegularExpressions;
using System.Windows.Documents;
using CPSProUI.DialogControls;
using CPSProUI.QuestionEditor.Model;
using CPSProUI.i18n;
using System.Collections.ObjectModel;

namespace CPSProUI.QuestionEditor
{
    class QuestionLibrary
    {
        /// <summary>
        /// Called on the lookup thread, not the UI thread, with the caller's param and the matching
        /// questions.
        /// </summary>
        public delegate void LookupCompleted(object param, IList<Question> results);

        /// <summary>
        /// One pending search: the text to find, a value passed back unchanged, and the callback.
        /// </summary>
        private class LookupRequest
        {
            public readonly string Pattern;
            public readonly LookupCompleted Handler;
            public readonly object Param;

            public LookupRequest(string pattern, object param, LookupCompleted handler)
            {
                Pattern = pattern;
                Param = param;
                Handler = handler;
            }
        }

        /// <summary>
        /// The queue of lookup requests.
        /// </summary>
        private static readonly Stack<LookupRequest> Requests = new Stack<LookupRequest>();

        /// <summary>
        /// The model of the question library list
        /// </summary>
        private static QuestionListProvider _questionLibrary = null;

        /// <summary>
        /// Indicates if the matching thread runs or not.
        /// </summary>
        private static bool _enabled = false;

        /// <summary>
        /// Pause, in milliseconds, after finding the request stack empty; a request made during the
        /// pause waits up to this long.
        /// </summary>
        private const int LOOKUP_DELAY = 500; //ms

        /// <summary>
        /// Runs once, before any member is first used, so the library is loaded by the time another
        /// member reads it.
        /// </summary>
        static QuestionLibrary()
        {
            Refresh();
        }

        /// <summary>
        /// Has no body; calling it runs the static constructor if it has not run yet, which loads
        /// the library.
        /// </summary>
        public static void Init() { }

        private static void Refresh()
        {
            // A missing file is first created from an empty template, so Load then reads a real
            // file.
            string questionLibraryFilePath = Path.Combine(Global.GetCommonAppDataDirectory(createIfMissing: true), "QuestionsLibrary.xml");
            if (!File.Exists(questionLibraryFilePath))
            {
                QuestionListProvider.NewTemplate("").SaveAsTemplate(questionLibraryFilePath, false);
            }

            try
            {
                _questionLibrary = QuestionListProvider.Load(questionLibraryFilePath, true);
            }
            catch (Exception ex)
            {
                Log.LogError("Error loading question list from " + questionLibraryFilePath, ex);
                _questionLibrary = null;
            }

            // On a failed or null load, the user sees an error and work goes on with an empty
            // in-memory list.
            if (_questionLibrary == null)
            {
                NavigationManager.ShowError(I18n.tr("cpsproi18n_general_error_loading_file", questionLibraryFilePath), I18n.tr("cpsproi18n_global__general_error_title"));
                _questionLibrary = QuestionListProvider.NewTemplate(""); ;
            }

            // Shortest question text first, which is also the order in which searches return their
            // results.
            SortQuestions();
        }

        /// <summary>
        /// Schedules the lookup request.
        /// </summary>
        /// <param name="pattern">The text to look for</param>
        public static void DoLookup(string pattern, object param, LookupCompleted completedHandler)
        {
            // Only pushes the request; it runs later on the lookup thread, and only while Enabled
            // is true. A newer request pushed before this one is taken replaces it.
            lock (Requests)
            {
                Requests.Push(new LookupRequest(pattern, param, completedHandler));
            }
        }

        /// <summary>
        /// Adds a question to the library
        /// </summary>
        /// <param name="richText">The question text</param>
        public static Question AddQuestion(string richText, Question question)
        {
            Question newQuestion = null;

            // Returns null with no change when the text is already in the library. Otherwise, the
            // new question takes richText as its Rtf and copies label, type, answer and media from
            // the given question, and the list is re-sorted and saved.
            lock (_questionLibrary)
            {
                if (!_questionLibrary.ContainsQuestionText(richText))
                {
                    newQuestion = _questionLibrary.AddNewQuestion();
                    newQuestion.Rtf = richText;
                    newQuestion.Label = question.Label;
                    newQuestion.Type = question.Type;
                    newQuestion.Answer = question.Answer;
                    newQuestion.Media = question.Media;
                    SortQuestions();
                    _questionLibrary.Save();
                }
            };
            return newQuestion;
        }

        /// <summary>
        /// Deletes a question from the library
        /// </summary>
        /// <param name="questionID">The question ID</param>
        public static void DeleteQuestion(string questionID)
        {
            // The list is changed and saved while holding the lock, as in AddQuestion.
            lock (_questionLibrary)
            {
                _questionLibrary.DeleteQuestionById(questionID);
                _questionLibrary.Save();
            }
        }

        /// <summary>
        /// Processes the queued requests.
        /// </summary>
        private static void PerformLookupTask(object state)
        {
            // Zero means check the stack right away; it becomes LOOKUP_DELAY after an empty check,
            // so the loop polls twice a second while idle.
            int sleepInterval = 0;
            // The loop ends once Enabled reads false; setting Enabled to true again queues a new
            // loop.
            while (Enabled)
            {
                // slow down a bit while typing is in progress
                if (sleepInterval != 0)
                {
                    Thread.Sleep(sleepInterval);
                }
                LookupRequest request = null;
                lock (Requests)
                {
                    if (Requests.Count == 0)
                    {
                        sleepInterval = LOOKUP_DELAY;
                        // The continue skips the search, but it still leaves the lock and tests
                        // Enabled again.
                        continue;
                    }
                    sleepInterval = 0;
                    // Pop takes the most recent request and Clear drops the older ones, so only
                    // the last pattern is searched. Example: requests for "a", "ab" and "abc"
                    // pushed between two checks lead to one search, for "abc".
                    request = Requests.Pop();
                    Requests.Clear();
                }

                if (request != null)
                {
                    // The pattern is escaped, so it matches as literal text anywhere in a
                    // question's Text, ignoring case: "a.b" finds "A.B" but not "axb".
                    Regex regex = new Regex(String.Format(".*{0}.*", Regex.Escape(request.Pattern)), RegexOptions.IgnoreCase);
                    List<Question> results = new List<Question>();
                    // Holding the library lock keeps AddQuestion and DeleteQuestion from changing
                    // the list during the scan.
                    lock (_questionLibrary)
                    {
                        foreach (Question item in _questionLibrary.Questions)
                        {
                            if (regex.IsMatch(item.Text))
                            {
                                results.Add(item);
                            }
                            if (!Enabled)
                            {
                                break;
                            }
                        }
                    }
                    try
                    {
                        // The callback runs on this pool thread, outside the library lock, and is
                        // skipped if lookups were disabled in the meantime; its exceptions are
                        // logged, so the loop keeps running.
                        if (Enabled && request.Handler != null)
                        {
                            request.Handler(request.Param, results);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogError("Error handling a question library lookup request!", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the matching of the question 
        /// library with the notes occurs or not.
        /// </summary>
        public static bool Enabled
        {
            get
            {
                lock (_questionLibrary)
                {
                    return _enabled;
                }
            }
            set
            {
                lock (_questionLibrary)
                {
                    // Setting the current value again does nothing; only a change from false to
                    // true starts a new lookup loop.
                    if (_enabled != value)
                    {
                        _enabled = value;
                    }
                    else
                    {
                        return;
                    }
                }
                if (value)
                {
                    // start the execution
                    ThreadPool.QueueUserWorkItem(new WaitCallback(PerformLookupTask));
                }
            }
        }

        /// <summary>
        /// Sorts in place by Text length, shortest first, using Move so the collection raises move
        /// notifications instead of being replaced. For each i, any later item that is shorter is
        /// moved to i, pushing the others down. Example: lengths 5,3,4 become 3,5,4 and then 3,4,5.
        /// </summary>
        private static void SortQuestions()
        {
            // A null library or question list is left as it is.
            if (_questionLibrary == null || _questionLibrary.Questions == null)
            {
                return;
            }
            ObservableCollection<Question> list = _questionLibrary.Questions;
            for (int i = 0; i < list.Count - 1; i++)
            {
                for (int j = i + 1; j < list.Count; j++)
                {
                    if (list[j].Text.Length < list[i].Text.Length)
                    {
                        list.Move(j, i);
                    }
                }
            }
        }
    }
}
