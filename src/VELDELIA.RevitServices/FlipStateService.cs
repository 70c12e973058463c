/*
 * Sets an instance text parameter to a hinge side on doors and windows, and to a mirrored state on
 * generic models and casework. Each value comes from the instance's type and is flipped when the
 * instance is mirrored. FlipStates collects both instance lists first, then writes each list in
 * its own transaction and assimilates both into one undo entry. Both sections read and write the
 * same two parameter names from the settings. WriteInstance skips any instance it cannot write,
 * without reporting it.
 */
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices;

/// <summary>Mirrored/not-mirrored and hinge-side occurrence flipping.</summary>
public class FlipStateService : IFlipStateService, IRegisterAsService
{
    /// <summary>Writes the hinge side of doors and windows and the mirrored state of
    /// generic models and casework, each section in its own transaction inside one
    /// transaction group.</summary>
    public FlipStateResult FlipStates(Document doc, FlipStateSettings settings)
    {
        // Both occurrence lists are enumerated BEFORE each transaction.
        var hingeSideCategories = new List<BuiltInCategory>
            { BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows };
        var mirroredCategories = new List<BuiltInCategory>
            { BuiltInCategory.OST_GenericModel, BuiltInCategory.OST_Casework };

        // The result counts are these list sizes, so they include instances later skipped for a
        // missing type value or parameter.
        var hingeSideFis = Collect(doc, hingeSideCategories);
        var mirroredFis = Collect(doc, mirroredCategories);

        // One Transaction per section inside one TransactionGroup.
        using var transactionGroup = new TransactionGroup(doc, "Flipstate");
        transactionGroup.Start();
        using (var tr = new Transaction(doc, "Flipstate - Hinge Side"))
        {

            tr.Start();
            foreach (var fi in hingeSideFis)
                ApplyHingeSide(doc, fi, settings);
            tr.Commit();
        }
        using (var tr = new Transaction(doc, "Flipstate - Mirrored"))
        {

            tr.Start();
            foreach (var fi in mirroredFis)
                ApplyMirrored(doc, fi, settings);
            tr.Commit();
        }
        transactionGroup.Assimilate();

        return new FlipStateResult { HingeSideCount = hingeSideFis.Count, MirroredCount = mirroredFis.Count };
    }

    /// <summary>
    /// Returns only placed family instances of the given categories; element types are excluded.
    /// </summary>
    private static List<FamilyInstance> Collect(Document doc, ICollection<BuiltInCategory> categories)
    {
        var filter = new ElementMulticategoryFilter(categories);
        return new FilteredElementCollector(doc).WherePasses(filter)
            .WhereElementIsNotElementType().OfClass(typeof(FamilyInstance))
            .Cast<FamilyInstance>().ToList();
    }

    private static void ApplyHingeSide(Document doc, FamilyInstance fi, FlipStateSettings settings)
    {
        var symbol = fi.Symbol;
        if (symbol is null) return;
        // The value comes from the type, so all instances of one type start from the same value; a
        // missing type parameter leaves the instance untouched.
        var originalValue = symbol.LookupParameter(settings.OriginalParamName)?.AsString();
        if (originalValue is null) return;
        // The not-applicable check runs first, so it takes priority if its value equals the left
        // or right value.
        if (originalValue == settings.OriginalNotApplicableHinge)
        {
            WriteInstance(fi, settings.InstanceParamName, settings.InstanceNotApplicableHinge);
            return;
        }
        if (originalValue != settings.OriginalLeft && originalValue != settings.OriginalRight)
        {
            // Without OverwriteOnNoMatch, an unrecognised type value leaves the instance as it is.
            if (settings.OverwriteOnNoMatch)
                WriteInstance(fi, settings.InstanceParamName, settings.NoMatchHinge);
            return;
        }
        // Mirroring swaps the side: a type value of Left writes InstanceRight on a mirrored
        // instance and InstanceLeft on an unmirrored one.
        var mirrored = fi.Mirrored;
        string flip;
        if (originalValue == settings.OriginalLeft)
            flip = mirrored ? settings.InstanceRight : settings.InstanceLeft;
        else
            flip = mirrored ? settings.InstanceLeft : settings.InstanceRight;
        WriteInstance(fi, settings.InstanceParamName, flip);
    }

    private static void ApplyMirrored(Document doc, FamilyInstance fi, FlipStateSettings settings)
    {
        var symbol = fi.Symbol;
        if (symbol is null) return;
        var originalValue = symbol.LookupParameter(settings.OriginalParamName)?.AsString();
        if (originalValue is null) return;
        if (originalValue == settings.OriginalNotApplicableMirror)
        {
            WriteInstance(fi, settings.InstanceParamName, settings.InstanceNotApplicableMirror);
            return;
        }
        if (originalValue != settings.OriginalMirrored && originalValue != settings.OriginalNotMirrored)
        {
            if (settings.OverwriteOnNoMatch)
                WriteInstance(fi, settings.InstanceParamName, settings.NoMatchMirror);
            return;
        }
        var mirrored = fi.Mirrored;
        string flip;
        // A type value of Mirrored on a mirrored instance writes InstanceNotMirrored, because the
        // two mirrorings cancel; an unmirrored instance gets InstanceMirrored.
        if (originalValue == settings.OriginalMirrored)
            flip = mirrored ? settings.InstanceNotMirrored : settings.InstanceMirrored;
        else
            flip = mirrored ? settings.InstanceMirrored : settings.InstanceNotMirrored;
        WriteInstance(fi, settings.InstanceParamName, flip);
    }

    private static void WriteInstance(FamilyInstance fi, string paramName, string value)
    {
        var p = fi.LookupParameter(paramName);
        // Missing or read-only parameters and any exception from Set are ignored, so one instance
        // never stops the transaction.
        if (p is null || p.IsReadOnly) return;
        try { p.Set(value); } catch { }
    }
}
