// Revit stand-in (RevitAPI): the document's creation helpers: room-separation lines and rooms.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document _doc;
        internal Document(DB.Document document) { _doc = document; }

        /// <summary>One room-separation line per curve on the sketch plane.</summary>
        public void NewRoomBoundaryLines(SketchPlane sketchPlane, CurveArray curveArray, View view)
        {
            _doc.RequireTransaction();
            foreach (var curve in curveArray) new ModelCurve(_doc, curve, sketchPlane, curveArray);
        }

        /// <summary>A room over the extent of the smallest loop of room-separation lines on the level around the point;
        /// with none around it the room is not enclosed.</summary>
        public Room NewRoom(Level level, UV point)
        {
            _doc.RequireTransaction();
            var outline = _doc.Elements.OfType<ModelCurve>()
                .Where(m => m.SketchPlane.LevelId == level.Id)
                .GroupBy(m => m.Loop)
                .Select(g => g.SelectMany(m => new[] { m.GeometryCurve.GetEndPoint(0), m.GeometryCurve.GetEndPoint(1) }).ToList())
                .Select(p => (min: new UV(p.Min(q => q.X), p.Min(q => q.Y)), max: new UV(p.Max(q => q.X), p.Max(q => q.Y))))
                .Where(o => o.min.U <= point.U && point.U <= o.max.U && o.min.V <= point.V && point.V <= o.max.V)
                .OrderBy(o => (o.max.U - o.min.U) * (o.max.V - o.min.V))
                .FirstOrDefault();
            return new Room(_doc, level, outline.min, outline.max);
        }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private Creation.Document _create;
        public Creation.Document Create => _create ??= new Creation.Document(this);
    }
}
