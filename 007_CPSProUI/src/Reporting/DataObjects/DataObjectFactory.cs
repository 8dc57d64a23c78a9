/*
 * Maps string IDs to data object types and builds instances on request. The static constructor
 * registers seven built-in IDs before any member is used, and RegisterDataObject can add more or
 * replace one. GetDataObject looks up the type and creates it through reflection, trying a
 * (Subject, string) constructor first and a (Subject) constructor second, so a registered type
 * needs only one of the two.
 */
using System;
using System.Collections.Generic;

namespace CPSProUI.Reporting.DataObjects
{
    public class DataObjectFactory
    {
        static Dictionary<string, Type> mDataObjectRegistry;
        static DataObjectFactory()
        {
            mDataObjectRegistry = new Dictionary<string, Type>();
            RegisterDataObject("ResponseMagnitudes", typeof(RespMagScoreDataObject));
            RegisterDataObject("ProbabilitiesScore", typeof(ProbabilitiesScoreDataObject));
            RegisterDataObject("OSSScore", typeof(OSSScoreDataObject));
            RegisterDataObject("NumericalScoresheet", typeof(NumericalScoresheetDataObject));
            RegisterDataObject("Subject", typeof(DataObjects.SubjectInformationDataObject));
            RegisterDataObject("Exam", typeof(DataObjects.ExamInformationDataObject));
            RegisterDataObject("QuestionList", typeof(DataObjects.QuestionListDataObject));
        }

        /// <summary>
        /// Duplicate IDs are ignored with a console message unless replace is true, in which case
        /// the old type is removed and the new one added. The type is not checked here, so a type
        /// that is not an IDataObject is only caught by the cast in GetDataObject. A null ID throws
        /// from the dictionary.
        /// </summary>
        public static void RegisterDataObject(string ID, Type type, bool replace = false)
        {
            if (mDataObjectRegistry.ContainsKey(ID))
            {
                System.Console.WriteLine(string.Format("DataObject with ID[{0}] already exists.", ID));
                if (!replace)
                {
                    System.Console.WriteLine("\tCaller did not request an override... ignoring");
                    return;
                }
                else
                {
                    System.Console.WriteLine("\tCaller requested an override...");
                    mDataObjectRegistry.Remove(ID);
                }
            }

            System.Console.WriteLine(string.Format("Registering {0} as {1}", type.ToString(), ID));
            mDataObjectRegistry.Add(ID, type);
        }

        /// <summary>
        /// Example: for "Exam" with arg "x", the registered type is built with (subject, "x") if it
        /// has that constructor; otherwise (subject) is used and arg is dropped. Returns null when
        /// neither constructor exists. Exceptions thrown inside a constructor arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        public static System.Windows.IDataObject GetDataObject(string ID, CPSCore.CPS.Subject subject, string arg = null)
        {
            if (!mDataObjectRegistry.ContainsKey(ID))
            {
                // Unknown IDs throw instead of returning null, so a null result means a registered
                // type had no usable constructor.
                throw new System.ArgumentOutOfRangeException(String.Format("DataObject for ID {0} does not exist.", ID));
            }

            Type requestedType = mDataObjectRegistry[ID];
            var constructor = requestedType.GetConstructor(new Type[] { typeof(CPSCore.CPS.Subject), typeof(string) });
            System.Windows.IDataObject result = null;
            if (constructor != null)
            {
                result = (System.Windows.IDataObject)constructor.Invoke(new object[] { subject, arg });
            }

            if (result == null)
            {
                constructor = requestedType.GetConstructor(new Type[] { typeof(CPSCore.CPS.Subject) });
                if (constructor != null)
                {
                    result = (System.Windows.IDataObject)constructor.Invoke(new object[] { subject });
                }
            }

            return result;
        }
    }
}
