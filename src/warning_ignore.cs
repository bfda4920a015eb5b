using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;


namespace Revit_Converter_Generic
{
    /// <summary>
    /// Handles warnings during Revit operations by deleting non-critical warnings.
    /// </summary>
    public class warning_ignore : Autodesk.Revit.DB.IFailuresPreprocessor
    {
        /// <summary>
        /// Processes failure messages and deletes warnings.
        /// </summary>
        Autodesk.Revit.DB.FailureProcessingResult Autodesk.Revit.DB.IFailuresPreprocessor.PreprocessFailures(Autodesk.Revit.DB.FailuresAccessor failuresAccessor)
        {
            var failures = failuresAccessor.GetFailureMessages();
            // With no messages, the accessor is left untouched and processing continues.
            if (failures.Count == 0)
                return Autodesk.Revit.DB.FailureProcessingResult.Continue;

            foreach (var failure in failures)
            {
                // The first error ends the loop; warnings before it were already deleted one by
                // one, and DeleteAllWarnings removes the rest, so no warning stays either way.
                if (failure.GetSeverity() == Autodesk.Revit.DB.FailureSeverity.Error)
                {
                    // Error-level failure; drop all warnings and roll back
                    failuresAccessor.DeleteAllWarnings();
                    return Autodesk.Revit.DB.FailureProcessingResult.ProceedWithRollBack;
                }
                // Warning-level failure; delete it
                failuresAccessor.DeleteWarning(failure);
            }

            // Reached only when every message was below error severity and has been deleted.
            return Autodesk.Revit.DB.FailureProcessingResult.Continue;
        }
    }
}
