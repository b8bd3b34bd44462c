using UnityEngine;

public partial class o2dSpriteEdgeGenerator
{
	private partial struct LineEquation2
	{
		/// <summary>
		/// The point where a x + b y = c of both lines holds, with z 0, by Cramer's rule. Parallel
		/// lines (determinant 0) give false and the zero vector.
		/// </summary>
		public static bool Intersect(LineEquation2 line1, LineEquation2 line2, out Vector3 point)
		{
			float determinant = line1.a * line2.b - line2.a * line1.b;
			if (determinant == 0.0f) {
				point = Vector3.zero;
				return false;
			}
			point = new Vector3(
				(line1.c * line2.b - line2.c * line1.b) / determinant,
				(line1.a * line2.c - line2.a * line1.c) / determinant,
				0.0f);
			return true;
		}
	}
}
