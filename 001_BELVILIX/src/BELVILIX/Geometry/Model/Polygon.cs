using UnityEngine;

namespace BELVILIX.Geometry.Model {
	/// <summary>
	/// A closed polygon given by its corner points in order.
	/// </summary>
	public class Polygon {

		public Vector2[] points;

		public static Polygon PolygonWithPoints(Vector2[] points){
			Polygon polygon = new Polygon();
			polygon.points = points;
			return(polygon);
		}

		/// <summary>
		/// Even-odd rule: a ray to the right from the point crosses the edges an odd number of
		/// times when the point is inside.
		/// </summary>
		public bool ContainsPoint(Vector2 point){
			bool inside = false;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
			{
				if ((points[i].y > point.y) != (points[j].y > point.y)
					&& point.x < (points[j].x - points[i].x) * (point.y - points[i].y) / (points[j].y - points[i].y) + points[i].x)
				{
					inside = !inside;
				}
			}
			return(inside);
		}

		public bool IsIntersectingWithSegment(Segment segment){
			for (int i = 0; i < points.Length; ++i)
			{
				Segment edge = Segment.SegmentWithPoints(points[i], points[(i + 1) % points.Length]);
				if (edge.IntersectsWithSegment(segment))
					return(true);
			}
			return(false);
		}
	}
}
