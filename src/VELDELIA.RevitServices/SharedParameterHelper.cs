/*
 * Manages shared parameter bindings in a Revit document by parameter name. Exists and Delete walk
 * the document's binding map to find a definition by name; Exists can also add a missing category
 * to the binding it finds. Create points the application at a temporary shared parameter file,
 * finds or adds the definition in a fixed group there, binds it, then restores the user's file
 * path. Every change runs in transactions these methods open themselves, so they need no other
 * transaction to be open in the document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace VELDELIA.RevitServices;

/// <summary>
///     Provides helpers for shared parameter management in Revit.
/// </summary>
public static class SharedParameterHelper
{
    /// <summary>
    /// Every definition Create makes goes into this group. The temp file stays between calls, so a
    /// name created once is found again and keeps its first data type.
    /// </summary>
    private const string DefinitionGroupName = "FABAtools";

    private static readonly string TemporaryFilePath = Path.Combine(Path.GetTempPath(), "FABAtool", "FABAtool.txt");

    /// <summary>
    ///     Checks whether a shared parameter with the given name is already bound to the specified category.
    ///     If the parameter is bound without that category, the category is added to its binding.
    /// </summary>
    public static bool Exists(Document doc, string paramName, Category category)
    {
        var bindings = doc.ParameterBindings;
        var iter = bindings.ForwardIterator();
        iter.Reset();

        while (iter.MoveNext())
        {
            var definition = iter.Key;
            // Only the first bound definition with this name is decided on; any later ones are
            // never checked unless it is not an ElementBinding.
            if (definition.Name != paramName) continue;

            if (bindings[definition] is not ElementBinding binding) continue;

            // Categories are matched by name, not id.
            foreach (var boundCategory in binding.Categories)
                if (((Category)boundCategory).Name == category.Name)
                    return true;

            // Any failure while adding the category, including another transaction already being
            // open, returns false.
            try
            {
                using var tx = new Transaction(doc, "Bind Shared Parameter Category");
                tx.Start();
                binding.Categories.Insert(category);
                doc.ParameterBindings.ReInsert(definition, binding);
                tx.Commit();
                return true;
            }
            catch
            {
                return false;
            }
        }

        return false;
    }

    /// <summary>
    ///     Creates a new shared parameter and binds it to the given categories.
    /// </summary>
    public static bool Create(
        Autodesk.Revit.UI.UIApplication uiApp,
        Document doc,
        string paramName,
        IList<Category> categories,
        bool isType = false,
        ForgeTypeId? dataType = null)
    {
        // The user's shared parameter file path is saved here and put back on both the success and
        // the error path.
        var originalSharedParameterPath = uiApp.Application.SharedParametersFilename;
        var targetSharedParameterPath = TemporaryFilePath;

        // Ensure the temporary file directory exists
        Directory.CreateDirectory(Path.GetDirectoryName(targetSharedParameterPath)!);

        // Ensure the temporary file exists
        if (!File.Exists(targetSharedParameterPath))
            using (File.Create(targetSharedParameterPath))
            {
            }

        // The group gathers both transactions into one undo step; if an error skips Assimilate,
        // disposing the group rolls them back.
        using var transGroup = new TransactionGroup(doc, "Create shared parameter: " + paramName);
        transGroup.Start();
        try
        {
            // Switch to temporary shared parameter file
            uiApp.Application.SharedParametersFilename = targetSharedParameterPath;

            var app = uiApp.Application;

            DefinitionFile sharedParameterFile;

            using (var trans = new Transaction(doc, "Add shared parameter definition"))
            {
                trans.Start();
                sharedParameterFile = app.OpenSharedParameterFile();

                DefinitionGroup group = null;
                foreach (DefinitionGroup g in sharedParameterFile.Groups)
                    if (g.Name == DefinitionGroupName)
                    {
                        group = g;
                        break;
                    }

                group ??= sharedParameterFile.Groups.Create(DefinitionGroupName);

                Definition definition = null;
                foreach (Definition d in group.Definitions)
                    if (d.Name == paramName)
                    {
                        definition = d;
                        break;
                    }

                // A new definition defaults to text when no data type is given.
                if (definition == null)
                {
                    var opt = new ExternalDefinitionCreationOptions(paramName, dataType ?? SpecTypeId.String.Text)
                    {
                        Visible = true
                    };
                    definition = group.Definitions.Create(opt);
                }

                trans.Commit();

                // Every passed category goes into one set, so the binding covers them all.
                var catSet = app.Create.NewCategorySet();
                foreach (var cat in categories) catSet.Insert(cat);

                trans.Start("Bind shared parameter");

                // isType chooses a type or an instance binding; both are shown under the Text
                // group.
                if (isType)
                {
                    var binding = app.Create.NewTypeBinding(catSet);
                    doc.ParameterBindings.Insert(definition, binding, GroupTypeId.Text);
                }
                else
                {
                    var binding = app.Create.NewInstanceBinding(catSet);
                    doc.ParameterBindings.Insert(definition, binding, GroupTypeId.Text);
                }

                trans.Commit();
            }

            // Always restore original shared parameter file path
            uiApp.Application.SharedParametersFilename = originalSharedParameterPath;

            transGroup.Assimilate();
            return true;
        }
        catch
        {
            // Always restore original shared parameter file path even on error
            uiApp.Application.SharedParametersFilename = originalSharedParameterPath;
            return false;
        }
    }

    /// <summary>
    ///     Deletes an existing shared parameter binding from the document. No exception if parameter doesn't exist.
    /// </summary>
    public static bool Delete(Document doc, string paramName)
    {
        var bindings = doc.ParameterBindings;
        var iter = bindings.ForwardIterator();
        iter.Reset();

        Definition targetDef = null;
        while (iter.MoveNext())
        {
            // Only the first binding with the name is taken.
            if (iter.Key.Name != paramName) continue;
            targetDef = iter.Key;
            break;
        }

        if (targetDef == null) return false;

        try
        {
            using var tx = new Transaction(doc, "Delete shared parameter binding: " + paramName);
            tx.Start();
            var removed = bindings.Remove(targetDef);
            // If Remove reports nothing removed, the transaction is rolled back and the document
            // stays unchanged.
            if (removed)
                tx.Commit();
            else
                tx.RollBack();
            return removed;
        }
        catch
        {
            return false;
        }
    }
}
