// Stands in for the Revit API so the add-in builds and runs here: an in-memory document and its transactions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates a Revit document in memory as a list of elements with ids counted from 1. Documents
    /// are plain text: Save writes a first line naming the document kind, then one line per
    /// described element. LoadFamily accepts only a file whose first line starts with "family
    /// document", so only families saved by this stub load, unlike Revit's .rfa files.
    /// </summary>
    public class Document
    {
        internal readonly List<Element> elements = new List<Element>();
        internal Transaction open_transaction;
        internal readonly string family_template;
        int next_id = 1;

        // Stand-in only: the failures pending in the document, which a test may fill.
        public readonly List<FailureMessageAccessor> failures = new List<FailureMessageAccessor>();

        internal Document(string family_template)
        {
            this.family_template = family_template;
            Create = new Creation.Document(this);
        }

        public string PathName { get; private set; } = "";
        public Settings Settings { get; } = new Settings();
        public Creation.Document Create { get; }

        internal void check_transaction()
        {
            if (open_transaction == null)
                throw new InvalidOperationException("Modification of the document is forbidden outside of a transaction.");
        }

        internal T add<T>(T element, bool check = true) where T : Element
        {
            if (check) check_transaction();
            element.Id = new ElementId(next_id++);
            elements.Add(element);
            return element;
        }

        public Element GetElement(ElementId id) => elements.FirstOrDefault(e => e.Id == id);

        public ElementId Import(string file, SATImportOptions options, View view)
        {
            check_transaction();
            if (!File.Exists(file)) throw new ArgumentException("The file to import does not exist: " + file);
            return add(new ImportInstance(this, file)).Id;
        }

        public bool LoadFamily(string filename, out Family family)
        {
            check_transaction();
            family = null;
            if (!File.Exists(filename) || !File.ReadLines(filename).First().StartsWith("family document")) return false;
            string name = Path.GetFileNameWithoutExtension(filename);
            family = add(new Family(this, name));
            family.symbols.Add(add(new FamilySymbol(this, name, family)).Id);
            return true;
        }

        public void Save()
        {
            if (PathName == "") throw new InvalidOperationException("The document has never been saved.");
            var lines = new List<string> { family_template == null ? "project document" : "family document from " + Path.GetFileName(family_template) };
            lines.AddRange(elements.Select(e => e.describe()).Where(l => l != null));
            File.WriteAllLines(PathName, lines);
        }

        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (File.Exists(filepath) && !options.OverwriteExistingFile) throw new InvalidOperationException("The file already exists: " + filepath);
            PathName = filepath;
            Save();
        }

        public bool Close(bool saveModified) { if (saveModified) Save(); return true; }
    }

    public class SATImportOptions { }
    public class SaveAsOptions { public bool OverwriteExistingFile { get; set; } }

    public class ElementSet { }

    public enum BuiltInCategory { OST_Views = -2000279 }

    public class Category { public ElementId Id { get; internal set; } }
    public class Settings { public Categories Categories { get; } = new Categories(); }

    public class Categories
    {
        public Category get_Item(BuiltInCategory category) => new Category { Id = new ElementId((int)category) };
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> elements;

        public FilteredElementCollector(Document document) { elements = document.elements; }

        public FilteredElementCollector OfClass(Type type) { elements = elements.Where(type.IsInstanceOfType); return this; }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            elements = elements.Where(e => e.category == category);
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => elements.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum TransactionStatus { Started, Committed, RolledBack }
    public enum FailureSeverity { Warning, Error }
    public enum FailureProcessingResult { Continue, ProceedWithRollBack, ProceedWithCommit }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureMessageAccessor
    {
        readonly FailureSeverity severity;
        public FailureMessageAccessor(FailureSeverity severity) { this.severity = severity; }
        public FailureSeverity GetSeverity() => severity;
    }

    public class FailuresAccessor
    {
        internal List<FailureMessageAccessor> failures;
        public IList<FailureMessageAccessor> GetFailureMessages() => failures.ToList();
        public void DeleteWarning(FailureMessageAccessor failure) => failures.Remove(failure);
        public void DeleteAllWarnings() => failures.RemoveAll(f => f.GetSeverity() == FailureSeverity.Warning);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor preprocessor;

        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor)
        {
            this.preprocessor = preprocessor;
            return this;
        }
    }

    public class Transaction : IDisposable
    {
        readonly Document document;
        FailureHandlingOptions options = new FailureHandlingOptions();
        int first_new_element;

        public Transaction(Document document) { this.document = document; }
        public Transaction(Document document, string name) : this(document) { }

        public TransactionStatus Start(string transactionName) => Start();

        public TransactionStatus Start()
        {
            if (document.open_transaction != null) throw new InvalidOperationException("Another transaction is already open in this document.");
            document.open_transaction = this;
            first_new_element = document.elements.Count;
            return TransactionStatus.Started;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => new FailureHandlingOptions { preprocessor = options.preprocessor };
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { this.options = options; }

        public TransactionStatus Commit()
        {
            if (document.open_transaction != this) throw new InvalidOperationException("The transaction has not been started.");
            var result = document.failures.Count > 0 ? options.preprocessor?.PreprocessFailures(new FailuresAccessor { failures = document.failures }) : null;
            document.open_transaction = null;
            if (result != FailureProcessingResult.ProceedWithRollBack)
                return document.failures.Any(f => f.GetSeverity() == FailureSeverity.Error) ? throw new InvalidOperationException("An error is not resolved.") : TransactionStatus.Committed;
            // A rollback here removes only the elements added since Start and keeps every other
            // change, whereas Revit undoes all of the transaction's changes.
            document.elements.RemoveRange(first_new_element, document.elements.Count - first_new_element);
            return TransactionStatus.RolledBack;
        }

        /// <summary>
        /// Only clears the open transaction and keeps its elements, unlike Revit, where disposing a
        /// transaction that is still started rolls it back.
        /// </summary>
        public void Dispose() { if (document.open_transaction == this) document.open_transaction = null; }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, DB.Structure.StructuralType structuralType)
        {
            if (!symbol.IsActive) throw new ArgumentException("The symbol is not active.");
            return document.add(new FamilyInstance(document, symbol, location));
        }
    }
}
