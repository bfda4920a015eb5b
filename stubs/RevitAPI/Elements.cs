// Stands in for the Revit API so the add-in builds and runs here: elements, points, lines, colours and moves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Element
    {
        internal readonly Document document;
        internal BuiltInCategory? category;
        internal readonly Dictionary<string, Parameter> parameters = new Dictionary<string, Parameter>();
        string name;

        internal Element(Document document, string name) { this.document = document; this.name = name; }

        public ElementId Id { get; internal set; }

        public string Name
        {
            get { return name; }
            set { document.check_transaction(); name = value; }
        }

        /// <summary>
        /// Unlike Revit, which gives null for a name the element lacks, this stub creates an empty
        /// parameter for any name.
        /// </summary>
        public Parameter LookupParameter(string name)
        {
            if (!parameters.ContainsKey(name)) parameters[name] = new Parameter { document = document };
            return parameters[name];
        }

        internal virtual string describe() => null;
    }

    public class Parameter
    {
        internal Document document;
        internal object value;

        /// <summary>
        /// Every Set here stores the value and returns true, with none of Revit's read-only or
        /// storage-type checks.
        /// </summary>
        bool store(object new_value)
        {
            document.check_transaction();
            value = new_value;
            return true;
        }

        public bool Set(string value) => store(value);
        public bool Set(double value) => store(value);
        public bool Set(int value) => store(value);
    }

    public class ImportInstance : Element
    {
        internal ImportInstance(Document document, string file) : base(document, file) { }
        internal override string describe() => "import " + Name;
    }

    public class Family : Element
    {
        internal readonly List<ElementId> symbols = new List<ElementId>();
        internal Family(Document document, string name) : base(document, name) { }
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(symbols);
    }

    public class FamilySymbol : Element
    {
        internal readonly Family family;
        internal FamilySymbol(Document document, string name, Family family) : base(document, name) { this.family = family; }
        public bool IsActive { get; private set; }

        public void Activate() { document.check_transaction(); IsActive = true; }
    }

    public class FamilyInstance : Element
    {
        internal readonly FamilySymbol symbol;
        internal XYZ location;
        internal readonly List<string> rotations = new List<string>();

        internal FamilyInstance(Document document, FamilySymbol symbol, XYZ location) : base(document, symbol.Name)
        {
            this.symbol = symbol;
            this.location = location;
        }

        internal override string describe() => string.Format("instance {0} family={1} type={2} location={3} rotations=[{4}] parameters=[{5}]",
            Id, symbol.family.Name, symbol.Name, location, string.Join("; ", rotations),
            string.Join("; ", parameters.Where(p => p.Value.value != null).Select(p => p.Key + "=" + p.Value.value)));
    }

    public class FilterElement : Element
    {
        internal FilterElement(Document document, string name) : base(document, name) { }
        public static bool IsNameUnique(Document document, string name) => !document.elements.OfType<FilterElement>().Any(f => f.Name == name);
    }

    public class SelectionFilterElement : FilterElement
    {
        readonly List<ElementId> ids = new List<ElementId>();
        SelectionFilterElement(Document document, string name) : base(document, name) { }

        /// <summary>
        /// No open transaction is needed to create this element here, whereas Revit requires one to
        /// create elements.
        /// </summary>
        public static SelectionFilterElement Create(Document document, string name) => document.add(new SelectionFilterElement(document, name));

        public void AddSet(ICollection<ElementId> elementIds)
        {
            document.check_transaction();
            ids.AddRange(elementIds.Except(ids));
        }

        internal override string describe() => string.Format("filter {0} elements={1}", Name, string.Join(",", ids));
    }

    public class FillPattern { public bool IsSolidFill { get; internal set; } }

    public class FillPatternElement : Element
    {
        readonly FillPattern pattern;
        internal FillPatternElement(Document document, string name, bool solid) : base(document, name) { pattern = new FillPattern { IsSolidFill = solid }; }
        public FillPattern GetFillPattern() => pattern;
    }

    public enum ViewFamily { ThreeDimensional }

    public class ViewFamilyType : Element
    {
        internal ViewFamilyType(Document document, string name, ViewFamily family) : base(document, name) { ViewFamily = family; }
        public ViewFamily ViewFamily { get; }
    }

    public class View : Element
    {
        readonly List<ElementId> hidden = new List<ElementId>();
        readonly Dictionary<ElementId, OverrideGraphicSettings> filters = new Dictionary<ElementId, OverrideGraphicSettings>();

        internal View(Document document, string name, bool is_template) : base(document, name)
        {
            category = BuiltInCategory.OST_Views;
            IsTemplate = is_template;
        }

        public bool IsTemplate { get; }
        public ICollection<ElementId> GetFilters() => filters.Keys.ToList();
        public OverrideGraphicSettings GetFilterOverrides(ElementId filterId) => filters[filterId].copy();

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            document.check_transaction();
            hidden.Remove(categoryId);
            if (hide) hidden.Add(categoryId);
        }

        public void AddFilter(ElementId filterId) => SetFilterOverrides(filterId, new OverrideGraphicSettings());

        public void SetFilterOverrides(ElementId filterId, OverrideGraphicSettings overrides)
        {
            document.check_transaction();
            filters[filterId] = overrides.copy();
        }

        internal override string describe() => string.Format("view {0}{1} filters=[{2}] hidden=[{3}]", Name, IsTemplate ? " (template)" : "",
            string.Join("; ", filters.Select(f => document.GetElement(f.Key).Name + " " + f.Value)), string.Join(",", hidden));
    }

    public class View3D : View
    {
        ViewOrientation3D orientation;
        View3D(Document document) : base(document, "{3D}", false) { }

        /// <summary>
        /// Like SelectionFilterElement.Create, this skips the open-transaction check Revit makes.
        /// </summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if ((document.GetElement(viewFamilyTypeId) as ViewFamilyType)?.ViewFamily != ViewFamily.ThreeDimensional)
                throw new System.ArgumentException("The view family type is not a 3D view family type.");
            return document.add(new View3D(document));
        }

        public void SetOrientation(ViewOrientation3D newViewOrientation3D)
        {
            document.check_transaction();
            orientation = newViewOrientation3D;
        }

        internal override string describe() => base.describe() + " forward=" + orientation?.forward;
    }

    public class ViewOrientation3D
    {
        internal readonly XYZ forward;
        /// <summary>
        /// The eye position and up direction are dropped, and up is not checked against forward as
        /// Revit does.
        /// </summary>
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection) { forward = forwardDirection; }
    }

    public class OverrideGraphicSettings
    {
        readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>();

        OverrideGraphicSettings set(string name, object value)
        {
            values[name] = value;
            return this;
        }

        internal OverrideGraphicSettings copy()
        {
            var result = new OverrideGraphicSettings();
            foreach (var value in values) result.set(value.Key, value.Value);
            return result;
        }

        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) => set("surface_pattern", id);
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) => set("surface", color);
        public OverrideGraphicSettings SetSurfaceForegroundPatternVisible(bool visible) => set("surface_visible", visible);
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) => set("cut_pattern", id);
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) => set("cut", color);
        public OverrideGraphicSettings SetCutForegroundPatternVisible(bool visible) => set("cut_visible", visible);

        public override string ToString() => string.Join(" ", values.Select(v => v.Key + "=" + v.Value));
    }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public double DotProduct(XYZ b) => X * b.X + Y * b.Y + Z * b.Z;
        public XYZ CrossProduct(XYZ b) => new XYZ(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => this * (1 / GetLength());

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.###},{1:0.###},{2:0.###})", X, Y, Z);
    }

    public class Line
    {
        internal XYZ start, end;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            // Only near-zero lengths are refused, not lines under Revit's larger short-curve
            // tolerance.
            if ((endpoint2 - endpoint1).GetLength() < 1e-9) throw new ArgumentException("The line is too short.");
            return new Line { start = endpoint1, end = endpoint2 };
        }

        /// <summary>
        /// Any index but 0 gives the end point; Revit throws for indices other than 0 and 1.
        /// </summary>
        public XYZ GetEndPoint(int index) => index == 0 ? start : end;
    }

    public class Color
    {
        readonly byte[] rgb;
        public Color(byte red, byte green, byte blue) { rgb = new[] { red, green, blue }; }
        public override string ToString() => "(" + string.Join(",", rgb) + ")";
    }

    public static class ElementTransformUtils
    {
        /// <summary>
        /// Only FamilyInstance is handled, since other elements fail the cast, and only its
        /// location point turns, about the axis by Rodrigues' formula, with the angle in radians as
        /// in Revit.
        /// </summary>
        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
        {
            document.check_transaction();
            var instance = (FamilyInstance)document.GetElement(elementToRotate);
            XYZ k = (axis.end - axis.start).Normalize();
            XYZ v = instance.location - axis.start;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            instance.location = axis.start + v * cos + k.CrossProduct(v) * sin + k * (k.DotProduct(v) * (1 - cos));
            instance.rotations.Add(string.Format(CultureInfo.InvariantCulture, "{0:0.###} deg about {1} at {2}", angle * 180 / Math.PI, k, axis.start));
        }

        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
        {
            document.check_transaction();
            var instance = (FamilyInstance)document.GetElement(elementToMove);
            instance.location = instance.location + translation;
        }
    }
}
