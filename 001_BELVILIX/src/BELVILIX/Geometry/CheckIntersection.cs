/*
 * Builds world-space polygons from two PolygonCollider2D shapes and reports whether they overlap.
 * Check converts each collider through GetPointArray and Polygon.PolygonWithPoints. It first asks
 * whether any vertex of either polygon lies inside the other. Only if none does, it asks whether
 * any edge of the second polygon meets the first. Containment catches one shape lying wholly
 * inside the other, and edge crossing catches overlaps where no vertex is inside.
 */
using UnityEngine;
using BELVILIX.Geometry.Model;

namespace BELVILIX.Geometry {
		public class CheckIntersection : MonoBehaviour {

		public CheckIntersection(){
			
		}

		/// <summary>
		/// Walks every edge of p2, including the closing edge from the last vertex back to the
		/// first, and stops at the first edge that p1 reports as intersecting. A p2 with no points
		/// yields false.
		/// </summary>
		private static bool CheckSegmentIntersect(Polygon p1, Polygon p2){

			for (int i = 0; i < p2.points.Length; ++i)
			{
				var p1e1 = p2.points[i];
				var p1e2 = (i + 1 == p2.points.Length) ? p2.points[0] : p2.points[i + 1];

				Geometry.Segment segment = Geometry.Segment.SegmentWithPoints(p1e1, p1e2);

				if (p1.IsIntersectingWithSegment(segment))
					return(true);
			}

			return(false);

		}

		/// <summary>
		/// Both directions are needed: a small polygon inside a large one has its vertices inside
		/// the large one, but not the reverse.
		/// </summary>
		private static bool CheckPointInside(Polygon p1, Polygon p2){

			foreach (Vector2 point in p2.points)
			{
				if (p1.ContainsPoint(point))
					return(true);
			}

			foreach (Vector2 point in p1.points)
			{
				if (p2.ContainsPoint(point))
					return(true);
			}

			return(false);
		}

		/// <summary>
		/// Applies the collider offset, lossy scale, then Z rotation, then position to each local
		/// point; parent skew and X/Y rotation are ignored.
		/// </summary>
		public static Vector2[] GetPointArray(PolygonCollider2D col){
		
			Vector2[] arrPoints = new Vector2[col.points.Length];
		
			for (int i = 0; i < col.points.Length; i++) {

				float x1 = (col.points [i].x + col.offset.x) * col.gameObject.transform.lossyScale.x;
				float y1 = (col.points [i].y + col.offset.y) * col.gameObject.transform.lossyScale.y;
				
				// Example: local point (1,0), zero offset, scale 2, Z rotation 90 degrees,
				// position (5,5) gives x1=2 and y1=0, then x2=5+0=5 and y2=5+2=7, so the result is
				// (5,7).
				float theta = col.gameObject.transform.eulerAngles.z*Mathf.Deg2Rad;

				float x2 = col.transform.position.x + (x1 * Mathf.Cos(theta) - y1 * Mathf.Sin(theta));
				float y2 = col.transform.position.y + (x1 * Mathf.Sin(theta) + y1 * Mathf.Cos(theta));

				arrPoints[i] = new Vector2(x2, y2);

			}

				return(arrPoints);
		}

		static Polygon InitPolygon(PolygonCollider2D col){

			Vector2 [] arrPoints = GetPointArray (col);

			Polygon polygon = Polygon.PolygonWithPoints (arrPoints);

			return(polygon);

		}
		
		public static bool Check(PolygonCollider2D col1, PolygonCollider2D col2){

			Polygon p1 = InitPolygon(col1);
			Polygon p2 = InitPolygon(col2);

			if (CheckPointInside(p1, p2))
				return(true);

			return(CheckSegmentIntersect(p1, p2));

		}
		
	}

}
