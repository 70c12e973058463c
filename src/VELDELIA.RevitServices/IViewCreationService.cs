/*
 * Declares name lookups for the project's scope boxes, levels, view family types, area schemes,
 * view templates and title block families, plus one call that creates views and sheets from a
 * settings object.
 */
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;
using System.Collections.Generic;

namespace VELDELIA.RevitServices;

public interface IViewCreationService : IRegisterAsService
{
    /// <summary>プロジェクトの全スコープボックス名</summary>
    IList<string> GetScopeBoxNames(Document doc);

    /// <summary>プロジェクトの全レベル名</summary>
    IList<string> GetLevelNames(Document doc);

    /// <summary>ビューファミリタイプ名</summary>
    IList<string> GetViewFamilyTypes(Document doc);

    /// <summary>面積スキーム名のリスト</summary>
    IList<string> GetAreaSchemes(Document doc);

    /// <summary>プロジェクト内のビューテンプレート名</summary>
    IList<string> GetViewTemplateNames(Document doc);

    /// <summary>プロジェクトに読み込まれている図面枠ファミリ名</summary>
    IList<string> GetTitleblockFamilyNames(Document doc);

    /// <summary>
    /// This is the only member that creates anything; the lookups above return plain name strings,
    /// not elements.
    /// </summary>
    ViewCreationResult CreateViewsAndSheets(Document doc, ViewCreationSettings settings);
}
