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
        var hingeSideFams = new List<BuiltInCategory>
            { BuiltInCategory.OST_Doors, BuiltInCategory.OST_Windows };
        var mirroredFams = new List<BuiltInCategory>
            { BuiltInCategory.OST_GenericModel, BuiltInCategory.OST_Casework };

        // Both lists are materialised before any transaction starts, so writes cannot change what
        // is iterated.
        var hingeSideFis = Collect(doc, hingeSideFams);
        var mirroredFis = Collect(doc, mirroredFams);

        // Spec: one Transaction per section inside one TransactionGroup.
        using var wg = new TransactionGroup(doc, "Flipstate");
        wg.Start();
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
        // Assimilate merges the two sections into a single undo step.
        wg.Assimilate();

        // Counts are instances collected, not instances actually written.
        return new FlipStateResult { HingeSideCount = hingeSideFis.Count, MirroredCount = mirroredFis.Count };
    }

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
        // The classification is read from the type, so all instances of a type share it; a missing
        // parameter or a null value skips the instance.
        var paramName = symbol.LookupParameter(settings.OriginalParamName)?.AsString();
        if (paramName is null) return;
        // Not-applicable is checked first, so it wins even when it equals the left or right value.
        if (paramName == settings.OriginalNotApplicableHinge)
        {
            WriteInstance(fi, settings.InstanceParamName, settings.InstanceNotApplicableHinge);
            return;
        }
        if (paramName != settings.OriginalLeft && paramName != settings.OriginalRight)
        {
            if (settings.OverwriteOnNoMatch)
                WriteInstance(fi, settings.InstanceParamName, settings.NoMatchHinge);
            return;
        }
        var mirrored = fi.Mirrored;
        string flip;
        if (paramName == settings.OriginalLeft)
            flip = mirrored ? settings.InstanceRight : settings.InstanceLeft;
        else
            flip = mirrored ? settings.InstanceLeft : settings.InstanceRight;
        WriteInstance(fi, settings.InstanceParamName, flip);
    }

    private static void ApplyMirrored(Document doc, FamilyInstance fi, FlipStateSettings settings)
    {
        var symbol = fi.Symbol;
        if (symbol is null) return;
        var paramName = symbol.LookupParameter(settings.OriginalParamName)?.AsString();
        if (paramName is null) return;
        if (paramName == settings.OriginalNotApplicableMirror)
        {
            WriteInstance(fi, settings.InstanceParamName, settings.InstanceNotApplicableMirror);
            return;
        }
        if (paramName != settings.OriginalMirrored && paramName != settings.OriginalNotMirrored)
        {
            if (settings.OverwriteOnNoMatch)
                WriteInstance(fi, settings.InstanceParamName, settings.NoMatchMirror);
            return;
        }
        var mirrored = fi.Mirrored;
        string flip;
        if (paramName == settings.OriginalMirrored)
            flip = mirrored ? settings.InstanceNotMirrored : settings.InstanceMirrored;
        else
            flip = mirrored ? settings.InstanceMirrored : settings.InstanceNotMirrored;
        WriteInstance(fi, settings.InstanceParamName, flip);
    }

    private static void WriteInstance(FamilyInstance fi, string paramName, string value)
    {
        var p = fi.LookupParameter(paramName);
        if (p is null || p.IsReadOnly) return;
        // A failed Set is silently ignored, so write errors are not counted or reported.
        try { p.Set(value); } catch { }
    }
}
