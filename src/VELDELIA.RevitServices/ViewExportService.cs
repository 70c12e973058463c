using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    /// <summary>View lookup, Yes/No parameter writer and drawing-list parameter management for view export.</summary>
    public class ViewExportService : IViewExportService
    {
        /// <summary>
        /// Nothing here awaits, so the task is already complete when returned; the work runs on the
        /// caller's thread, as the Revit API requires.
        /// </summary>
        public Task<List<VELDELIARevitView>> GetAllViewsWithYesNoAsync(Document doc)
        {
            // Built once up front so that checking whether each view is placed on a sheet is a set
            // lookup rather than a new scan.
            var placedIds = CollectPlacedViewIds(doc);

            var result = new List<VELDELIARevitView>();
            foreach (View v in new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>())
            {
                if (v.IsTemplate) continue;
                if (v.ViewType == ViewType.ProjectBrowser) continue;
                if (v.ViewType == ViewType.SystemBrowser) continue;
                if (v.ViewType == ViewType.Internal) continue;
                if (v is ViewSheet) continue;         // Sheets have their own dialog
                if (v is ViewSchedule) continue;      // Schedules have their own dialog
                if (placedIds.Contains(v.Id)) continue; // Placed on a sheet = already printed

                // Skip views that Revit says cannot be printed.
                if (!v.CanBePrinted) continue;

                var dto = new VELDELIARevitView
                {
                    Id = v.Id.Value,
                    UniqueId = v.UniqueId,
                    Name = v.Name,
                    Category = v.Category?.Name ?? "View",
                    ViewType = v.ViewType.ToString(),
                    Scale = ResolveScaleLabel(v),
                    IsTemplate = false
                };
                AddParameters(dto, v);
                result.Add(dto);
            }

            // Sorted by type name, then view name, ignoring case, so the list groups by view type.
            return Task.FromResult(
                result.OrderBy(v => v.ViewType, System.StringComparer.OrdinalIgnoreCase)
                      .ThenBy(v => v.Name, System.StringComparer.OrdinalIgnoreCase)
                      .ToList());
        }

        /// <summary>
        /// Does nothing, without any error, if the element is gone, has no parameter of that name,
        /// or the parameter is read-only; a failed Set reaches the caller and leaves the transaction
        /// uncommitted, so it is rolled back when disposed.
        /// </summary>
        public void WriteYesNoParameter(Document doc, VELDELIARevitView view, string paramName, bool value)
        {
            var el = doc.GetElement(new ElementId(view.Id));
            if (el == null) return;

            var param = el.LookupParameter(paramName);
            if (param == null || param.IsReadOnly) return;

            using (var t = new Transaction(doc, "Set " + paramName))
            {
                t.Start();
                // Yes/No parameters are stored as integers: 1 is Yes, 0 is No.
                param.Set(value ? 1 : 0);
                t.Commit();
            }
        }

        public bool CreateDrawingList(UIApplication uiApp, Document doc, string listName)
        {
            if (string.IsNullOrWhiteSpace(listName)) return false;

            var viewsCat = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Views);

            // If a parameter with this name already exists on Views, that counts as success and it
            // is not recreated.
            if (SharedParameterHelper.Exists(doc, listName, viewsCat)) return true;

            // An instance parameter of Yes/No type, bound to the Views category; each drawing list
            // is one such flag.
            return SharedParameterHelper.Create(uiApp, doc, listName, new List<Category> { viewsCat },
                isType: false,
                dataType: SpecTypeId.Boolean.YesNo);
        }

        public bool DeleteDrawingList(Document doc, string listName)
        {
            if (string.IsNullOrWhiteSpace(listName)) return false;
            return SharedParameterHelper.Delete(doc, listName);
        }

        /// <summary>
        /// Collects the set of view ids that are already placed on a sheet via a Viewport. These views are excluded from the "select views to export" list.
        /// </summary>
        private static HashSet<ElementId> CollectPlacedViewIds(Document doc)
        {
            var ids = new HashSet<ElementId>();
            foreach (Viewport vp in new FilteredElementCollector(doc).OfClass(typeof(Viewport)).Cast<Viewport>())
            {
                try { ids.Add(vp.ViewId); }
                catch { }
            }
            return ids;
        }

        private static string ResolveScaleLabel(View view)
        {
            // Views without a numeric scale get a blank label.
            try
            {
                var scale = view.Scale;
                // For example, a scale of 100 gives "1 : 100"; zero or negative gives a blank
                // label.
                return scale > 0 ? $"1 : {scale}" : string.Empty;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Sorts the element's parameters into the DTO's text, Yes/No, integer and number buckets.
        /// </summary>
        private static void AddParameters(VELDELIARevitView dto, Element element)
        {
            foreach (Parameter param in element.Parameters)
            {
                if (param.Definition == null) continue;
                var def = param.Definition;

                var entry = new VELDELIARevitParameter
                {
                    Name          = def.Name,
                    StorageType   = param.StorageType.ToString(),
                    IsReadOnly    = param.IsReadOnly,
                    DefinitionId  = (int?)(def as InternalDefinition)?.Id.Value,
                    Formula       = "",
                    BuiltInId     = param.Id is ElementId bpId && System.Enum.IsDefined(typeof(BuiltInParameter), (int)bpId.Value)
                        ? ((BuiltInParameter)bpId.Value).ToString() : "",
                    Value         = ReadValue(param),
                };

                switch (param.StorageType)
                {
                    // ElementId-stored parameters get a value but go in no bucket, so they are not
                    // shown on the DTO.
                    case StorageType.String:
                        dto.TextParameters[def.Name] = entry;
                        break;
                    case StorageType.Integer:
                        // Yes/No is told apart from a plain integer by its spec type, since both
                        // are stored as integers.
                        if (def.GetDataType()?.TypeId == SpecTypeId.Boolean.YesNo.TypeId)
                            dto.YesNoParameters[def.Name] = entry;
                        else
                            dto.IntegerParameters[def.Name] = entry;
                        break;
                    case StorageType.Double:
                        dto.NumberParameters[def.Name] = entry;
                        break;
                }
            }
        }

        private static object ReadValue(Parameter param) => param.StorageType switch
        {
            StorageType.String  => param.AsString() ?? "",
            StorageType.Integer => param.AsInteger(),
            StorageType.Double  => param.AsDouble(),
            StorageType.ElementId => param.AsElementId().Value,
            _ => ""
        };
    }
}
