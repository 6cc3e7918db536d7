/*
 * Turns DXF curve entities read through netDxf into sampled 3D points, and checks whether a DXF
 * file can be loaded. Circles and arcs become three points placed in a plane frame built from the
 * entity normal. 2D polylines are cut into straight or bulged segments, each sampled by
 * GetLwPolyLine. Splines take one of two paths: rational evaluation at evenly spaced parameters,
 * or knot generation, a cubic control-point solve and sampling at even arc-length steps. The
 * arc-length path measures length by Gauss–Legendre quadrature of the curve's speed and inverts it
 * by Newton iteration, with SpanIndex and the recursive BasisFun beneath every evaluator. Every
 * member is static, and the two MathNet builders are the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;
using netDxf.Header;
using MathNet.Numerics.LinearAlgebra;
using System.IO;

namespace Garretor.DXFParser
{
    /// <summary>
    /// Every member is static, so the class only groups the helpers and holds no per-instance
    /// state.
    /// </summary>
    internal class Functions
    {
        /// <summary>
        /// Shared MathNet factory for dense double vectors, used wherever this class builds a
        /// MathNet vector.
        /// </summary>
        internal static readonly VectorBuilder<double> VectorBuilder = Vector<double>.Build;
        /// <summary>
        /// Factory for the dense matrices of the control-point solve in BSpline_CalcuControlpoints.
        /// </summary>
        internal static readonly MatrixBuilder<double> MatrixBuilder = Matrix<double>.Build;


        #region 曲线信息获取
        /// <summary>
        /// 获取等分圆上的3个点
        /// </summary>
        /// <param name="circle">输入的圆</param>
        /// <param name="points">圆上的点[0,2π/3,4π/3]</param>
        /// <returns></returns>
        internal static int Get3PointsOfCircle(Circle circle, ref netDxf.Vector3[] points)
        {
            circle.Normal.Normalize();
            //find a normalized vector aligned to x axis
            Vector<double> xAxis;
            // Crossing the normal with the X axis gives a vector in the circle's plane. Worked
            // case: normal (0,0,1) gives (0,1,0) here, yAxis then becomes (1,0,0), so angle 0 lies
            // on +X and angles grow toward +Y.
            xAxis = Cross(VectorBuilder.DenseOfArray(circle.Normal.ToArray()), VectorBuilder.DenseOfArray(new double[] { 1, 0, 0 }));
            Vector<double> yAxis = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 0 });
            // A normal parallel to X makes that cross product exactly the zero vector (yAxis still
            // holds zeros at this point), so Y is crossed instead; only an exact zero takes this
            // branch.
            if (xAxis.Equals(yAxis))
            {
                xAxis = Cross(VectorBuilder.DenseOfArray(circle.Normal.ToArray()), VectorBuilder.DenseOfArray(new double[] { 0, 1, 0 })).Normalize(2);
            }
            xAxis = xAxis.Normalize(2);
            // Second in-plane axis, at right angles to both the first axis and the normal; cosine
            // terms run along it and sine terms along xAxis.
            yAxis = Cross(xAxis, VectorBuilder.DenseOfArray(circle.Normal.ToArray()));
            double r = circle.Radius;
            // The stored order is 0, 4π/3, 2π/3, so points[1] lies at 240° and points[2] at 120°,
            // each a third of a turn from the others.
            double[] angles = new double[3] { 0, 4 * Math.PI / 3, 2 * Math.PI / 3 };

            points = new Vector3[3];
            // Each point is center + r·cos(a)·yAxis + r·sin(a)·xAxis; with the +Z normal of the
            // worked case, angle 2π/3 lands at center + r·(−0.5, √3/2, 0).
            Vector<double> pt_array = VectorBuilder.DenseOfArray(circle.Center.ToArray()) + yAxis * r * Math.Cos(angles[0]) + xAxis * r * Math.Sin(angles[0]);
            points[0] = new Vector3(pt_array.ToArray());

            pt_array = VectorBuilder.DenseOfArray(circle.Center.ToArray()) + yAxis * r * Math.Cos(angles[1]) + xAxis * r * Math.Sin(angles[1]);
            points[1] = new Vector3(pt_array.ToArray());

            pt_array = VectorBuilder.DenseOfArray(circle.Center.ToArray()) + yAxis * r * Math.Cos(angles[2]) + xAxis * r * Math.Sin(angles[2]);
            points[2] = new Vector3(pt_array.ToArray());
            // The return value is 1 on every path.
            return 1;
        }
        /// <summary>
        /// 获得圆弧上的3个点
        /// </summary>
        /// <param name="arc">圆弧</param>
        /// <param name="points">圆弧上的点<起点，中点，终点></param>
        /// <returns></returns>
        internal static int Get3PointsOfArc(Arc arc, ref Vector3[] points)
        {
            arc.Normal.Normalize();
            //find a normalized vector aligned to x axis
            Vector<double> xAxis;
            // The plane frame is built as in Get3PointsOfCircle, so angle 0 lies along yAxis and
            // angles grow toward xAxis.
            xAxis = Cross(VectorBuilder.DenseOfArray(arc.Normal.ToArray()), VectorBuilder.DenseOfArray(new double[] { 1, 0, 0 }));
            Vector<double> yAxis = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 0 });
            if (xAxis.Equals(yAxis))
            {
                xAxis = Cross(VectorBuilder.DenseOfArray(arc.Normal.ToArray()), VectorBuilder.DenseOfArray(new double[] { 0, 1, 0 })).Normalize(2);
            }
            xAxis = xAxis.Normalize(2);
            yAxis = Cross(xAxis, VectorBuilder.DenseOfArray(arc.Normal.ToArray()));
            // DXF arc angles are in degrees; they are turned into radians, and the middle angle
            // starts as their mean.
            double[] angles = new double[3] { arc.StartAngle / 180 * Math.PI, 0, arc.EndAngle / 180 * Math.PI };
            angles[1] = (angles[0] + angles[2]) / 2;

            // When the arc passes through 0°, the mean falls on the opposite side, so half a turn
            // is added. Example: start 350° and end 10° give a mean of 180°, and adding 180° gives
            // 360°, the true middle.
            if (arc.StartAngle > arc.EndAngle)
                angles[1] += Math.PI;

            // For a normal with negative Z, the three angles are swapped end for end, so points[0]
            // is taken at EndAngle and points[2] at StartAngle, with the middle unchanged. With
            // normal (0,0,−1) the frame gives center + r·(cos a, −sin a, 0). Reverse buffers the
            // sequence when enumeration starts, so writing into angles inside the loop still reads
            // the old order.
            if (arc.Normal.Z < 0)
            {
                int itor = 0;
                foreach (double val in angles.Reverse<double>())
                {
                    angles[itor] = val;
                    itor++;
                }
            }

            points = new Vector3[3];
            Vector<double> pt_array = VectorBuilder.DenseOfArray(arc.Center.ToArray()) + yAxis * arc.Radius * Math.Cos(angles[0]) + xAxis * arc.Radius * Math.Sin(angles[0]);
            points[0] = new Vector3(pt_array.ToArray());

            pt_array = VectorBuilder.DenseOfArray(arc.Center.ToArray()) + yAxis * arc.Radius * Math.Cos(angles[1]) + xAxis * arc.Radius * Math.Sin(angles[1]);
            points[1] = new Vector3(pt_array.ToArray());

            pt_array = VectorBuilder.DenseOfArray(arc.Center.ToArray()) + yAxis * arc.Radius * Math.Cos(angles[2]) + xAxis * arc.Radius * Math.Sin(angles[2]);
            points[2] = new Vector3(pt_array.ToArray());
            return 1;
        }
        /// <summary>
        /// Samples a spline into points. Control-point splines are evaluated as NURBS at parameter
        /// steps of deta_u. Fit-point splines are rebuilt as cubic curves through their fit points
        /// and sampled every 0.001 of arc length, so deta_u affects only the first path.
        /// </summary>
        internal static void GetSplinePoints(Spline spline, ref netDxf.Vector3[] pointsOfCurve,double deta_u=0.01)
        {
            if (spline.CreationMethod == SplineCreationMethod.ControlPoints)
            {
                // Positions and weights are copied row by row, so row i of tempPoints and
                // tempWeight[i] describe the same control point, as NURBSpline expects.
                int nControlnums = spline.ControlPoints.Count;
                double[,] tempPoints = new double[nControlnums, 3];
                double[] tempWeight = new double[nControlnums];
                //必须保证nBasis+degree-1≤nControlnums
                int i = 0;
                foreach (SplineVertex vertex in spline.ControlPoints)
                {
                    tempPoints[i, 0] = vertex.Position.X;
                    tempPoints[i, 1] = vertex.Position.Y;
                    tempPoints[i, 2] = vertex.Position.Z;
                    tempWeight[i] = vertex.Weight;
                    i++;
                }

                double[] knots = spline.Knots.ToArray();
                // This is the five-argument overload, which steps the parameter evenly rather than
                // the arc length.
                var points = NURBSpline(tempPoints, spline.Degree, knots, deta_u, tempWeight);

                // A rows×3 array has a Length of three times its row count, so Length/3 is the
                // number of sampled points.
                pointsOfCurve = new Vector3[points.Length / 3];
                for (int j = 0; j < points.Length / 3; j++) { pointsOfCurve[j] = new Vector3(points[j, 0], points[j, 1], points[j, 2]); }

            }
            else
            {
                // Length n+6 matches the n + 2·3 knots the generators below return for degree 3;
                // if the parameterization matches no case, this array of zeros is passed on
                // unchanged.
                double[] knot = new double[spline.FitPoints.Count + 6];
                
                switch (spline.KnotParameterization)
                {
                    case SplineKnotParameterization.FitChord:
                        // Every branch builds degree-3 knots, and the control-point solve and
                        // sampling below also use degree 3.
                        knot = GetKnotsByChordLength(spline.FitPoints.ToList(), 3);
                        break;
                    case SplineKnotParameterization.FitCentripetal:
                        knot = GetKnotsCentripetalMthod(spline.FitPoints.ToList(), 3);
                        break;
                    case SplineKnotParameterization.FitUniform:
                        knot = GetKnotsByEquidistantMethod(spline.FitPoints.ToList(), 3);
                        break;
                    case SplineKnotParameterization.FitCustom:
                        // Custom knots are taken as stored in the spline and used with the same
                        // degree-3 indexing as the generated ones.
                        knot = spline.Knots.ToArray();
                        break;
                }

                Vector3 startTangent = new Vector3(new double[3] { 0, 0, 0 });
                Vector3 endTangent = new Vector3(new double[3] { 0, 0, 0 });
                // Tangents are used only when both ends have one; otherwise both stay zero, and
                // BSpline_CalcuControlpoints then falls back to its own fixed end vectors.
                if (spline.StartTangent.HasValue && spline.EndTangent.HasValue)
                { 
                    startTangent = (Vector3)spline.StartTangent;
                    endTangent = (Vector3)spline.EndTangent; 
                }
                double[,] pts = BSpline_CalcuControlpoints(knot,spline.FitPoints.ToList(),  3, startTangent,endTangent);
                // Sampling here is by arc length with a fixed spacing of 0.001; every point needs
                // a Newton solve, and every Newton step runs a full quadrature.
                double[,] points = BSpline(pts, 3, knot, 0.001);
                pointsOfCurve = new Vector3[points.Length / 3];
                for (int j = 0; j < points.Length / 3; j++) { pointsOfCurve[j] = new Vector3(points[j, 0], points[j, 1], points[j, 2]); }

            }

        }
        /// <summary>
        /// Samples a 2D polyline into 3D points at its elevation. Each segment from one vertex to
        /// the next uses the start vertex's bulge; arcs are sampled about every deta of arc length,
        /// and straight segments give start, midpoint and end.
        /// </summary>
        internal static void GetPolylinePoints(Polyline2D polyline2D, ref netDxf.Vector3[] pointsOfCurve, double deta = 0.01)
        {
            int count = polyline2D.Vertexes.Count;
            // A closed polyline gets one extra slot that repeats the first vertex, so the closing
            // segment is handled like any other.
            if (polyline2D.IsClosed)
                count++;

            int counter = 0;
            double[,] point = new double[count, 2];
            double[] bulge = new double[count];
            foreach (Polyline2DVertex ver in polyline2D.Vertexes)
            {
                point[counter, 0] = ver.Position.X;
                point[counter, 1] = ver.Position.Y;
                bulge[counter] = ver.Bulge;
                counter++;
            }
            if (polyline2D.IsClosed)
            {
                point[count - 1, 0] = point[0, 0];
                point[count - 1, 1] = point[0, 1];
                // The repeated vertex's bulge is never read, because the loop below reads
                // bulge[counter] only for segment starts; the closing segment takes the last real
                // vertex's bulge.
                bulge[count - 1] = 0;
            }
            List<netDxf.Vector3> points = new List<netDxf.Vector3>();
            // Runs count−1 segments. Example: an open polyline with two straight segments gives 3
            // points for the first and 2 more for the second, 5 in all.
            for (counter = 0; counter < count - 1; counter++)
            {
                Vector<double> start = VectorBuilder.DenseOfArray(new double[] { point[counter, 0], point[counter, 1] });
                Vector<double> end = VectorBuilder.DenseOfArray(new double[] { point[counter + 1, 0], point[counter + 1, 1] });

                // Each segment adds its own samples, from its start to its end. A shared vertex is
                // added once, so later segments skip their first point.
                double[,] p = GetLwPolyLine(start, end, bulge[counter], deta);

                int c = p.Length / 2;
                for (int i = counter == 0 ? 0 : 1; i < c; i++)
                {
                    // Z comes from the polyline's elevation; X and Y are used as sampled, with no
                    // transform by the polyline's normal.
                    points.Add(new Vector3(p[i, 0], p[i, 1], polyline2D.Elevation));
                }
            }
            // The list is then copied into the ref array, which is replaced rather than filled.
            pointsOfCurve = new Vector3[points.Count()];
            counter = 0;
            foreach (Vector3 point3 in points)
            {
                pointsOfCurve[counter] = point3;
                counter++;
            }
        }

        /// <summary>
        /// Checks a DXF file and returns a code: 0 when the file does not exist, −1 when its
        /// version is Unknown or has an enum value below 5, −2 when loading yields null, and 1 when
        /// it loads. The loaded document is not kept, so a caller that needs it must load the file
        /// again.
        /// </summary>
        internal static int FileCheck(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);

            if (!fi.Exists)

                return 0;

            // The version is checked before the full load, so unknown or old-enum files are turned
            // away first.
            DxfVersion dxfVersion = DxfDocument.CheckDxfFileVersion(fileName, out bool isBinary);

            if (dxfVersion == DxfVersion.Unknown || (int)dxfVersion < 5)

                return -1;

            //list of folders to use while search for support files 
            List<string> supportFolders = new List<string>
            {
                @".\Support"
            };

            // Support files the drawing refers to are looked up in a Support folder relative to
            // the current directory.
            DxfDocument doc = DxfDocument.Load(fileName, supportFolders);

            if (doc == null)

                return -2;

            else

                return 1;
        }


        /// <summary>
        /// Samples one polyline segment in the XY plane from start to end. A bulge of 0 gives the
        /// segment's start, midpoint and end. Otherwise the arc is rebuilt from the chord and the
        /// bulge: a positive sign turns counter-clockwise, a negative one clockwise, and the
        /// included angle is 4·atan|bulge|.
        /// </summary>
        internal static double[,] GetLwPolyLine(Vector<double> start, Vector<double> end, double bulge, double deta)
        {
            double[,] points;
            if (bulge == 0)
            {
                double[,] p3 = new double[3, 2] { { start[0], start[1] }, { 0.5 * (start[0] + end[0]), 0.5 * (start[1] + end[1]) }, { end[0], end[1] } };
                return p3;
            }
            double D = (end - start).Norm(2);//距离
            // Radius from chord length D and bulge b is D/4·(1/|b|+|b|). Example: b = 1 is a half
            // circle, and D = 2 gives radius 1.
            double radius = D / 4 * (1 / Math.Abs(bulge) + Math.Abs(bulge));
            Vector<double> center_o = (start + end) / 2;
            // h is the distance from the chord's midpoint to the center; it is 0 for a half
            // circle.
            double h = radius * Math.Sqrt(1 - Math.Pow(D / 2 / radius, 2));
            // o_prime has length h and points along the chord, from its midpoint toward end.
            Vector<double> o_prime = h / D * 2 * (end - center_o);
            
            Vector<double> zAxis = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 1 });
            // The rotation below turns o_prime by −beta. beta = −π/2 turns it 90°
            // counter-clockwise, putting the center left of start→end, for 0 < b ≤ 1 and b ≤ −1.
            // beta = π/2 turns it clockwise, putting the center on the right, for b > 1 and −1 < b
            // < 0.
            double beta = -Math.PI * 0.5;
            if (bulge > 1 || (bulge > -1 && bulge < 0)) beta = Math.PI * 0.5;
            Vector<double> tmp = VectorBuilder.Dense(2);
            tmp[0] = o_prime[0] * Math.Cos(beta) + o_prime[1] * Math.Sin(beta);
            tmp[1] = -o_prime[0] * Math.Sin(beta) + o_prime[1] * Math.Cos(beta);
            Vector<double> center = tmp + center_o;
            //求向量center到start的长度和方向
            Vector<double> dir = (start - center).Normalize(2);
            // Crossing Z with dir gives dir turned 90° counter-clockwise, (−dir.y, dir.x); it is
            // flipped for a negative bulge so the sweep runs clockwise. Worked case: start (0,0),
            // end (2,0) and b = 1 give center (1,0), dir (−1,0), direction (0,−1), and the halfway
            // sample (1,−1).
            Vector<double> direction = Cross(zAxis, VectorBuilder.DenseOfArray(new double[3] { dir[0], dir[1], 0 }));
            if (bulge < 0) direction *= -1;
            double includedAngle = 4 * Math.Atan(Math.Abs(bulge));
            // The number of steps is the arc length (angle × radius) divided by the spacing, and
            // at least one. Example: angle π, radius 1 and deta 0.01 give 314 steps.
            int n = Math.Max(1, (int)Math.Floor((includedAngle * radius) / deta));

            // The samples i = 0..n are stored, from the arc's start to its end.
            points = new double[n + 1, 2];
            for (int i = 0; i <= n; i++)
            {
                // Sample i sits at i/n of the included angle, so sample 0 is start and sample n
                // lands on end, up to rounding.
                beta = includedAngle / n * i;
                points[i, 0] = center[0] + dir[0] * radius * Math.Cos(beta) + direction[0] * radius * Math.Sin(beta);
                points[i, 1] = center[1] + dir[1] * radius * Math.Cos(beta) + direction[1] * radius * Math.Sin(beta);
            }
            return points;

        }
        /// <summary>
        /// Uses the same segment geometry as the array overload, but returns only two points for a
        /// straight segment, or three for an arc, with Z = 0 throughout. The bulge is read from
        /// Start, since a vertex's bulge belongs to the segment leaving it.
        /// </summary>
        internal static List<Vector3> GetLwPolyLine(Polyline2DVertex Start, Polyline2DVertex End, double deta)
        {
            List<Vector3> points = new List<Vector3>();
            if (Start.Bulge == 0)
            {
                points.Add(new Vector3(Start.Position.X, Start.Position.Y, 0));
                points.Add(new Vector3(End.Position.X, End.Position.Y, 0));
                return points;
            }
            Vector2 start = new Vector2(Start.Position.X, Start.Position.Y);
            Vector2 end = new Vector2(End.Position.X, End.Position.Y);
            double D = (end - start).Modulus();//距离
            double radius = D / 4 * (1 / Math.Abs(Start.Bulge) + Math.Abs(Start.Bulge));
            Vector2 center_o = (start + end) / 2;
            double h = radius * Math.Sqrt(1 - Math.Pow(D / 2 / radius, 2));
            Vector2 o_prime = h / D * 2 * (end - center_o);

            Vector<double> zAxis = VectorBuilder.DenseOfArray(new double[3] { 0, 0, 1 });
            double beta = -Math.PI * 0.5;
            if (Start.Bulge > 1 || (Start.Bulge > -1 && Start.Bulge < 0)) beta = Math.PI * 0.5;
            Vector2 tmp = new Vector2();
            tmp[0] = o_prime[0] * Math.Cos(beta) + o_prime[1] * Math.Sin(beta);
            tmp[1] = -o_prime[0] * Math.Sin(beta) + o_prime[1] * Math.Cos(beta);
            Vector2 center = tmp + center_o;
            //求向量center到start的长度和方向
            Vector2 dir = (start - center) / (start - center).Modulus();
            Vector3 direction = new Vector3(Cross(zAxis, VectorBuilder.DenseOfArray(new double[3] { dir[0], dir[1], 0 })).ToArray());
            if (Start.Bulge < 0) direction *= -1;
            double includedAngle = 4 * Math.Atan(Math.Abs(Start.Bulge));
            Vector3 pt = new Vector3();
            // The angles 0, half and full included angle give the start, the arc's midpoint and
            // the end.
            double[] region = new double[3] { 0, includedAngle / 2, includedAngle };
            for (int i = 0; i < 3; i++)
            {

                pt.X = center[0] + dir[0] * radius * Math.Cos(region[i]) + direction[0] * radius * Math.Sin(region[i]);
                pt.Y = center[1] + dir[1] * radius * Math.Cos(region[i]) + direction[1] * radius * Math.Sin(region[i]);
                pt.Z = 0;
                points.Add(pt);
            }
            return points;
        }
        #endregion

        #region B样条/非均匀有理B样条
        /// <summary>
        /// 使用弦长规则计算B样条曲线的节点
        /// </summary>
        /// <param name="fitpoints">拟合点</param>
        /// <param name="degree">阶数</param>
        /// <returns></returns>
        internal static double[] GetKnotsByChordLength(List<Vector3> fitpoints, int degree)
        {
            // Chord-length knots for n fit points and the given degree, n+2·degree values in all:
            // degree+1 zeros, ones from index n+degree−1 to the end, and interior values that are
            // running sums of the chord lengths over their total. Example with degree 3 and chords
            // 1, 1, 2: [0,0,0,0,0.25,0.5,1,1,1,1].
            int n = fitpoints.Count;
            double[] Knots = new double[n + 2 * degree];
            double[] Li = new double[n + 2 * degree];
            double sum_L = 0;
            for (int i = 0; i < n - 1; i++)
            {
                Li[i] = Math.Sqrt(Math.Pow(fitpoints[i + 1].X - fitpoints[i].X, 2) + Math.Pow(fitpoints[i + 1].Y - fitpoints[i].Y, 2) + Math.Pow(fitpoints[i + 1].Z - fitpoints[i].Z, 2));
                sum_L += Li[i];
            }
            for (int i = 0; i < degree + 1; i++)
            {
                Knots[i] = 0;
            }
            for (int i = n + degree - 1; i < n + 2 * degree; i++)
            {
                Knots[i] = 1;
            }
            // Knot i+1 adds chord i−degree, so the interior knots run from index degree+1 to
            // n+degree−2, and the last chord closes the gap to 1. Consecutive equal fit points add
            // nothing and repeat a knot.
            for (int i = degree; i < n + degree - 2; i++)
            {
                Knots[i + 1] = Knots[i] + Li[i - degree] / sum_L;
            }
            return Knots;
        }

        /// <summary>
        /// Calculate the knots using Centripetal method
        /// </summary>
        /// <param name="fitpoints">the fit points of the BSpline Curve</param>
        /// <param name="degree">the order of the bspline curve</param>
        /// <returns></returns>
        internal static double[] GetKnotsCentripetalMthod(List<Vector3> fitpoints, int degree)
        {
            int n = fitpoints.Count;
            double[] Knots = new double[n + 2 * degree];
            double[] Li = new double[n + 2 * degree];
            double sum_L = 0;
            for (int i = 0; i < n - 1; i++)
            {
                Li[i] = Math.Sqrt(Math.Pow(fitpoints[i + 1].X - fitpoints[i].X, 2) + Math.Pow(fitpoints[i + 1].Y - fitpoints[i].Y, 2) + Math.Pow(fitpoints[i + 1].Z - fitpoints[i].Z, 2));
                // Same layout as GetKnotsByChordLength, but each chord is replaced by its square
                // root before summing, which narrows the spread between long and short chords.
                // Example: chords 1, 1, 4 become 1, 1, 2, again giving [0,0,0,0,0.25,0.5,1,1,1,1]
                // for degree 3.
                Li[i] = Math.Sqrt(Li[i]);
                sum_L += Li[i];
            }
            for (int i = 0; i < degree + 1; i++)
            {
                Knots[i] = 0;
            }
            for (int i = n + degree - 1; i < n + 2 * degree; i++)
            {
                Knots[i] = 1;
            }
            for (int i = degree; i < n + degree - 2; i++)
            {
                Knots[i + 1] = Knots[i] + Li[i - degree] / sum_L;
            }
            return Knots;
        }

        internal static double[] GetKnotsByEquidistantMethod(List<Vector3> fitpoints, int degree)
        {
            // Uniform knots with the same clamped layout, where interior knot i is
            // (i−degree)/(n−1). Example: 4 fit points and degree 3 give [0,0,0,0,1/3,2/3,1,1,1,1].
            // Only the count of fit points is read, never their positions.
            int n = fitpoints.Count;
            double[] Knots = new double[n + 2 * degree];
            for (int i = 0; i < degree + 1; i++)
            {
                Knots[i] = 0;
            }
            for (int i = n + degree - 1; i < n + 2 * degree; i++)
            {
                Knots[i] = 1;
            }
            for (int i = degree + 1; i < n + degree - 1; i++)
            {
                Knots[i] = (i - degree) / (double)(n - 1);
            }
            return Knots;
        }


        internal static double[,] BSpline_CalcuControlpoints(double[] U, List<Vector3> fitpoints, int degree, Vector3 startTangent,Vector3 endTangent)
        {
            // Solves for the control points of the cubic curve through the fit points. It returns
            // n+degree−1 rows: the first fit point, size = n+degree−3 solved points, then the last
            // fit point. The row offsets d[i+1]..d[i+4] and the 1/3 factors are those of degree 3,
            // which is what GetSplinePoints passes.
            int fitpoint_num = fitpoints.Count;
            double[,] controlpoints = new double[fitpoint_num + degree - 1, 3];

            Vector3 zeroVec = new Vector3(new double[3]);
            double[] t1 = new double[3] { 0, 0, 1 };
            double[] t2 = new double[3] { -1, 0, 0 };
            // The given tangents replace both defaults when either of them is non-zero; when both
            // are zero, the fixed vectors above serve as the end directions.
            if (!startTangent.Equals(zeroVec) ||!endTangent.Equals(zeroVec))
            {
                t1 = startTangent.ToArray();
                t2 = endTangent.ToArray();
            }
            double[] d = new double[fitpoint_num + 2 * degree];

            // d[i] is the width of knot interval i; for clamped cubic knots d[0..2] are 0, and
            // d[3] is the first real interval.
            for (int i = 0; i < fitpoint_num + degree - 1; i++)
                d[i] = U[i + 1] - U[i];

            int size = fitpoint_num + degree - 3;
            Matrix<double> matrix_A = MatrixBuilder.Dense(size, size);
            Matrix<double> matrix_B = MatrixBuilder.Dense(size, 3);
            matrix_A[0, 0] = 1;
            matrix_A[size - 1, size - 1] = 1;
            // Row 0 of A is the identity, so the second control point is the first fit point plus
            // the start tangent times a third of the first interval d[3], which is the cubic
            // end-derivative relation.
            for (int i = 0; i < 3; i++)
                matrix_B[0, i] = fitpoints[0][i] + (d[3] / 3) * t1[i];
            // The last row mirrors this at the far end, stepping back from fit point size−1 (the
            // last one when degree is 3) along the end tangent by a third of the last interval
            // d[size+1].
            for (int i = 0; i < 3; i++)
                matrix_B[size - 1, i] = fitpoints[size - 1][i] - (d[size + 1] / 3) * t2[i];
            // Interior row i ties unknowns i−1, i and i+1 to fit point i, giving a tridiagonal
            // system whose coefficients come from neighbouring knot-interval widths; its right
            // side is fit point i scaled by d[i+2]+d[i+3].
            for (int i = 1; i <= size - 2; i++)
            {
                matrix_A[i, i - 1] = Math.Pow(d[i + 3], 2) / (d[i + 1] + d[i + 2] + d[i + 3]);         //（i，i-1）处的元素
                matrix_A[i, i] = d[i + 3] * (d[i + 1] + d[i + 2]) / (d[i + 1] + d[i + 2] + d[i + 3]) + d[i + 2] * (d[i + 3] + d[i + 4]) / (d[i + 2] + d[i + 3] + d[i + 4]);                                              //（i，i）处的元素
                matrix_A[i, i + 1] = Math.Pow(d[i + 2], 2) / (d[i + 2] + d[i + 3] + d[i + 4]);
                for (int j = 0; j < 3; j++)
                    matrix_B[i, j] = (d[i + 2] + d[i + 3]) * fitpoints[i][j];
            }

            // Row k of the solution becomes control point k+1 of the result.
            Matrix<double> control_points = matrix_A.Inverse() * matrix_B;

            for (int i = 0; i < fitpoint_num + degree - 1; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // The first and last indices take the end fit points directly, so the clamped
                    // curve starts and ends on them; the rows between are copied from the
                    // solution, shifted by one.
                    if (i == 0)
                        controlpoints[i, j] = fitpoints[0][j];
                    else if (i == fitpoint_num + degree - 2)
                        controlpoints[i, j] = fitpoints[fitpoint_num - 1][j];
                    else
                        controlpoints[i, j] = control_points[i - 1, j];
                }
            }
            return controlpoints;
        }

        /// <summary>
        /// Samples a B-spline at even arc-length steps of deta. It measures the whole length once,
        /// then for each sample finds by Newton iteration the parameter whose length from the start
        /// is i·deta, and sums the basis functions there. isPeriodic is not read.
        /// </summary>
        internal static double[,] BSpline(double[,] controlPoints, int degree, double[] knots, double deta, bool isPeriodic = false)
        {
            int n = controlPoints.Length / 3;

            double totalLength = BSplineGuassLengendre(knots[degree], knots[degree + n - 1], controlPoints, knots, degree);
            // Example: a length of 1.2345 with deta 0.001 gives 1234 steps and 1235 rows.
            int length = (int)Math.Floor(totalLength / deta);
            double[,] points = new double[length + 1, 3];
            double variable;

            for (int i = 0; i <= length; i++)
            {
                double s = deta * i;
                variable = NewtonIteration_SolveBSplinePoint(knots[degree], knots[degree + n - 1], s, 0.00001, controlPoints, knots, degree);
                int span = SpanIndex(knots, variable);
                // Only the degree+1 basis functions of the span can be non-zero there, so the sum
                // is limited to them.
                for (int j = span - degree; j <= span; ++j)
                {
                    double basic = BasisFun(j, degree, knots, variable);
                    points[i, 0] += controlPoints[j, 0] * basic;
                    points[i, 1] += controlPoints[j, 1] * basic;
                    points[i, 2] += controlPoints[j, 2] * basic;
                }
            }
            // The last row is replaced by the last control point, where a clamped curve ends; in
            // the example above, the final gap grows from 0.001 to 0.0015.
            points[length, 0] = controlPoints[n - 1, 0];
            points[length, 1] = controlPoints[n - 1, 1];
            points[length, 2] = controlPoints[n - 1, 2];
            return points;
        }
        /// <summary>
        /// 计算BSpline曲线上对应的点
        /// </summary>
        /// <param name="controlPoints">控制点</param>
        /// <param name="degree">阶数</param>
        /// <param name="knots">节点</param>
        /// <param name="u">特定位置</param>
        /// <returns>returns the point on the BSpline</returns>
        internal static double[] BSpline(double[,] controlPoints, int degree, double[] knots, double u, int single)
        {
            // Evaluates one point at parameter u by summing control points times the degree+1
            // basis values of u's span. The int parameter only tells this overload apart from the
            // sampling one; its value is not read.
            double[] point = new double[3];

            int span = SpanIndex(knots, u);
            for (int j = span - degree; j <= span; ++j)
            {
                double basic = BasisFun(j, degree, knots, u);
                point[0] += controlPoints[j, 0] * basic;
                point[1] += controlPoints[j, 1] * basic;
                point[2] += controlPoints[j, 2] * basic;
            }


            return point;
        }
        internal static double BSpline_IntegralFunc(double[,] controlPoints, int degree, double[] knots, double u)
        {
            // Returns |C′(u)|, the curve's speed at u and the integrand of arc length. The
            // derivative of a degree-p B-spline is a degree-(p−1) B-spline with control points
            // p·(P[i+1]−P[i])/(u[i+p+1]−u[i+1]), built below.
            double integral_fun;

            int n = controlPoints.Length / 3;
            // With fewer than two control points there is no derivative, so the speed is 0.
            if (n <= 1)
            {
                return 0;
            }
            //求控制点
            double[,] points = new double[n - 1, 3];
            for (int i = 0; i < n - 1; i++)
            {
                points[i, 0] = degree * (controlPoints[i + 1, 0] - controlPoints[i, 0]) / (knots[i + degree + 1] - knots[i + 1]);
                points[i, 1] = degree * (controlPoints[i + 1, 1] - controlPoints[i, 1]) / (knots[i + degree + 1] - knots[i + 1]);
                points[i, 2] = degree * (controlPoints[i + 1, 2] - controlPoints[i, 2]) / (knots[i + degree + 1] - knots[i + 1]);
            }
            // build aplitar knots vector
            degree = degree - 1;
            //求节点
            double[] knots_min = new double[(n - 1) + degree + 1 + 1];
            // The knots are shifted down by one, dropping the first, to serve the lowered degree.
            for (int i = 0; i < (n - 1) + degree + 1 + 1; i++)
            {
                knots_min[i] = knots[i + 1];
            }

            //求各个point

            double[] point_of_u = BSpline(points, degree, knots_min, u, 1);
            // Length of the derivative vector returned by the single-point overload.
            integral_fun = Math.Sqrt(Math.Pow(point_of_u[0], 2) + Math.Pow(point_of_u[1], 2) + Math.Pow(point_of_u[2], 2));

            return integral_fun;
        }
        /// <summary>
        /// 使用Gauss Legendre积分公式求B样条曲线的长度
        /// </summary>
        /// <param name="left">积分下限</param>
        /// <param name="right">积分上限</param>
        /// <param name="controlPoints">控制点</param>
        /// <param name="knots">节点</param>
        /// <param name="degree">次数</param>
        /// <returns>曲线长度</returns>
        internal static double BSplineGuassLengendre(double left, double right, double[,] controlPoints, double[] knots, int degree)
        {
            // Standard five-point Gauss–Legendre weights and nodes on [−1,1], in matching order;
            // the rule is exact for polynomials up to degree 9.
            double[] coefficient_array = new double[5] { 0.5688888888888889, 0.4786286704993665, 0.4786286704993665, 0.236926885061891, 0.236926885061891 };
            double[] variable_array = new double[5] { 0.000000000, -0.5384693101056831, 0.5384693101056831, -0.906179845938664, 0.906179845938664 };


            double curveLength = 0;
            // The rule is applied on each piece of [left,right] cut at the knots inside it, and the
            // pieces are added.
            double[] cuts = knots.Where(k => k > left && k < right).Distinct().Prepend(left).Append(right).ToArray();
            // Example: left 0, right 1 and knots [0,0,0,0,0.25,0.5,1,1,1,1] give cuts
            // [0,0.25,0.5,1], so three pieces and 15 speed evaluations. A spline's derivative is a
            // polynomial only inside one knot span, so cutting at the knots keeps each piece
            // smooth. If right is below left, no knot lies between them, and the single
            // negative-width piece yields a negative length.
            for (int j = 1; j < cuts.Length; ++j)
            {
                for (int i = 0; i < 5; ++i)
                {
                    // This maps each node from [-1,1] onto the piece [cuts[j-1],cuts[j]].
                    curveLength += 0.5 * (cuts[j] - cuts[j - 1]) * coefficient_array[i] * BSpline_IntegralFunc(controlPoints, degree, knots, 0.5 * (cuts[j] - cuts[j - 1]) * variable_array[i] + (cuts[j] + cuts[j - 1]) / 2);
                }
            }


            return curveLength;
        }

        /// <summary>
        /// 使用Gauss_Lengendre积分和牛顿迭代法求B样条曲线的反函数，已知曲线弧长求弧长对应的点
        /// </summary>
        /// <param name="left">积分下限</param>
        /// <param name="right">积分上限</param>
        /// <param name="s">已知弧长</param>
        /// <param name="eps">迭代误差</param>
        /// <param name="controlpoints">控制点</param>
        /// <param name="knots">节点</param>
        /// <param name="degree">次数</param>
        /// <returns>返回弧长对应的参数值</returns>
        internal static double NewtonIteration_SolveBSplinePoint(double left, double right, double s, double eps, double[,] controlPoints, double[] knots, int degree)
        {
            // The first guess is the fraction s/total, used directly as a parameter value.
            double deta_s = s / BSplineGuassLengendre(left, right, controlPoints, knots, degree);
            for (int i = 0; i < 10000; i++)
            {
                double previous_deta_s = deta_s;
                // Newton step on f(u) = length(left,u) − s, whose derivative is the speed from
                // BSpline_IntegralFunc; each step integrates again from left. Example: s = 0 with
                // left = 0 gives guess 0 and f = 0, so the first step changes nothing and 0 is
                // returned.
                deta_s -= (BSplineGuassLengendre(left, deta_s, controlPoints, knots, degree) - s) / BSpline_IntegralFunc(controlPoints, degree, knots, deta_s);
                if (Math.Abs(deta_s - previous_deta_s) < eps)
                    return deta_s;
            }
            // If 10000 steps pass without the change dropping below eps, Int32.MinValue comes back
            // as the parameter.
            return Int32.MinValue;
        }

        //绘制BSpline曲线
        internal static double[,] NURBSpline(double[,] controlPoints, int degree, double[] knots, double deta, double[] weigth)
        {
            // Samples a NURBS curve at evenly spaced parameters across [knots[degree],
            // knots[degree+n−1]], not at even arc length. Each point is ΣN·w·P / ΣN·w over the
            // span's degree+1 basis functions. Example: domain [0,1] with deta 0.01 gives 100
            // steps and 101 points.
            int n = controlPoints.Length / 3;
            // If the domain is shorter than deta, nBasisum is 0 and the result is a single row
            // holding the last control point.
            int nBasisum = (int)Math.Floor((knots[degree + n - 1] - knots[degree]) / deta);

            double[,] points = new double[nBasisum + 1, 3];//deta,控制现实点的长度可能无法整除，加一要求曲线上倒数第二的长度与整除相等
            double[] variable = new double[nBasisum + 1];
            for (int i = 0; i < nBasisum; i++)
                variable[i] = knots[degree] + i * (knots[degree + n - 1] - knots[degree]) / nBasisum;
            // The last parameter is set exactly to the domain end rather than taken from the step
            // formula.
            variable[nBasisum] = knots[degree + n - 1];

            for (int i = 0; i <= nBasisum; ++i)
            {
                int Span = SpanIndex(knots, variable[i]);

                double sum = 0;
                for (int j = Span - degree; j <= Span; ++j)
                {
                    double basic = BasisFun(j, degree, knots, variable[i]) * weigth[j];
                    points[i, 0] += controlPoints[j, 0] * basic;
                    points[i, 1] += controlPoints[j, 1] * basic;
                    points[i, 2] += controlPoints[j, 2] * basic;
                    sum = sum + basic;
                }
                points[i, 0] = points[i, 0] / sum;
                points[i, 1] = points[i, 1] / sum;
                points[i, 2] = points[i, 2] / sum;
            }
            // At the final knot, every degree-0 value from BasisFun is 0 because its interval is
            // half-open, so the weighted sum there is 0/0; the last row is therefore set to the
            // last control point, the end of a clamped curve.
            points[nBasisum, 0] = controlPoints[n - 1, 0];
            points[nBasisum, 1] = controlPoints[n - 1, 1];
            points[nBasisum, 2] = controlPoints[n - 1, 2];
            return points;
        }

        /// <summary>
        /// B样条基函数
        /// </summary>
        /// <param name="i">基函数的次数</param>
        /// <param name="degree">B样条的阶数</param>
        /// <param name="U">B样条的节点</param>
        /// <param name="variable">变量</param>
        /// <returns>
        /// the value of basic function Njp,or the value of basic function of N[0,0](u)
        /// </returns>
        internal static double BasisFun(int i, int degree, double[] U, double variable)
        {
            // Cox–de Boor recursion: a degree-0 function is 1 on [U[i], U[i+1]) and 0 elsewhere,
            // and each higher degree blends two functions one degree lower. A zero-width
            // denominator sets its term to 0, so repeated knots are allowed. Nothing is cached, so
            // the number of calls doubles with each degree, and at u equal to the last knot every
            // degree-0 value is 0.
            if (degree == 0)
            {
                if (U[i] <= variable && variable < U[i + 1]) return 1; else return 0;
            }
            else
            {
                double N_k_m_1;
                if ((U[i + degree] - U[i]) == 0)
                {
                    N_k_m_1 = 0;
                }
                else
                {
                    N_k_m_1 = ((variable - U[i]) / (U[i + degree] - U[i]));
                }
                double N_k1_m_1;
                if ((U[i + degree + 1] - U[i + 1]) == 0)
                {
                    N_k1_m_1 = 0;
                }
                else
                {
                    N_k1_m_1 = ((U[i + degree + 1] - variable) / (U[i + degree + 1] - U[i + 1]));
                }
                return N_k_m_1 * BasisFun(i, degree - 1, U, variable) + N_k1_m_1 * BasisFun(i + 1, degree - 1, U, variable);
            }

        }
        internal static double[] BSpline_IntegralFunc_XYZ(double[,] controlPoints, int degree, double[] knots, double u)
        {
            // Returns the derivative vector C′(u) of a B-spline as its x, y and z parts, built
            // from the same difference control points as BSpline_IntegralFunc.
            // NURBSpline_IntegralFunc calls it on weighted points and on repeated weights.
            double Q_x = 0.0, Q_y = 0.0, Q_z = 0.0;
            int n = controlPoints.Length / 3;

            //求控制点
            double[] Qx = new double[n - 1];
            double[] Qy = new double[n - 1];
            double[] Qz = new double[n - 1];
            for (int i = 0; i < n - 1; i++)
            {
                Qx[i] = degree * (controlPoints[i + 1, 0] - controlPoints[i, 0]) / (knots[i + degree + 1] - knots[i + 1]);
                Qy[i] = degree * (controlPoints[i + 1, 1] - controlPoints[i, 1]) / (knots[i + degree + 1] - knots[i + 1]);
                Qz[i] = degree * (controlPoints[i + 1, 2] - controlPoints[i, 2]) / (knots[i + degree + 1] - knots[i + 1]);
            }
            // build aplitar knots vector
            degree = degree - 1;
            //求节点
            double[] knots_min = new double[(n - 2) + degree + 1 + 1];
            // With the lowered degree, this copies knots[1] through knots[n+degree−1], dropping
            // the first and last knots; that leaves exactly the count that n−1 points of the lower
            // degree need.
            for (int i = 0; i < (n - 2) + degree + 1 + 1; i++)
            {
                knots_min[i] = knots[i + 1];
            }
            // The span is found in the shortened knots, so j indexes the difference points
            // directly.
            int span = SpanIndex(knots_min, u);
            for (int j = span - degree; j <= span; ++j)
            {
                double basic = BasisFun(j, degree, knots_min, u);
                Q_x += Qx[j] * basic;
                Q_y += Qy[j] * basic;
                Q_z += Qz[j] * basic;
            }
            return new double[] { Q_x, Q_y, Q_z };
        }


        /// <summary>
        /// 计算自变量为u时，NURBS曲线的积分值
        /// </summary>
        /// <param name="controlPoints">控制点数组</param>
        /// <param name="degree">阶数</param>
        /// <param name="knots">节点数组</param>
        /// <param name="weigth">权重数组</param>
        /// <param name="u">自变量</param>
        /// <returns>NURBS曲线的积分值</returns>
        internal static double NURBSpline_IntegralFunc(double[,] controlPoints, int degree, double[] knots, double[] weigth, double u)
        {
            //NURBS的积分函数通过 mathematica 计算的结果如下：
            double[,] Pw = new double[controlPoints.Length / 3, 3];
            // w holds each weight copied into all three columns, so the derivative helper returns
            // W′(u) in every component; Pw holds the weighted points, whose curve is A(u) =
            // ΣN·w·P.
            double[,] w = new double[controlPoints.Length / 3, 3];
            for (int i = 0; i < controlPoints.Length / 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    Pw[i, j] = controlPoints[i, j] * weigth[i];
                    w[i, j] = weigth[i];
                }
            }
            double[] weightedDerivative = BSpline_IntegralFunc_XYZ(Pw, degree, knots, u);
            double[] weightDerivative = BSpline_IntegralFunc_XYZ(w, degree, knots, u);
            double weightSum = 0;

            // weightSum is W(u) = ΣN·w over u's span.
            int span = SpanIndex(knots, u);
            for (int i = span - degree; i <= span; ++i)
            {
                weightSum += BasisFun(i, degree, knots, u) * weigth[i];
            }

            double[] q = NURBSpline(controlPoints, degree, knots, weigth, u);
            // Quotient rule: with C = A/W, C′ = (A′ − W′·C)/W, taken per coordinate; the returned
            // value is |C′(u)|, the speed used for NURBS arc length.
            double Qx = (weightedDerivative[0] - weightDerivative[0] * q[0]) / weightSum;
            double Qy = (weightedDerivative[1] - weightDerivative[1] * q[1]) / weightSum;
            double Qz = (weightedDerivative[2] - weightDerivative[2] * q[2]) / weightSum;
            double Qw = Math.Sqrt(Math.Pow(Qx, 2) + Math.Pow(Qy, 2) + Math.Pow(Qz, 2));

            return Qw;
        }
        /// <summary>
        /// 使用Gauss Legendre公式计算NURBS曲线积分值
        /// </summary>
        /// <param name="left">曲线积分下限</param>
        /// <param name="right">曲线积分上限</param>
        /// <param name="controlPoints">控制点</param>
        /// <param name="weight">权值</param>
        /// <param name="knots">节点</param>
        /// <param name="degree">阶数</param>
        /// <returns></returns>
        internal static double NURBSplineGuassLengendre(double left, double right, double[,] controlPoints, double[] weight, double[] knots, int degree)
        {
            double[] coefficient_array = new double[5] { 0.5688888888888889, 0.4786286704993665, 0.4786286704993665, 0.236926885061891, 0.236926885061891 };
            double[] variable_array = new double[5] { 0.000000000, -0.5384693101056831, 0.5384693101056831, -0.906179845938664, 0.906179845938664 };


            double curveLength = 0;

            // Same five-point rule as BSplineGuassLengendre, but applied over [left,right] as one
            // piece, without cutting at the knots. Its arguments take weight before knots.
            for (int i = 0; i < 5; ++i)
            {
                curveLength += 0.5 * (right - left) * coefficient_array[i] * NURBSpline_IntegralFunc(controlPoints, degree, knots, weight, 0.5 * (right - left) * variable_array[i] + (right + left) / 2);
            }


            return curveLength;
        }
        /// <summary>
        /// 使用Gauss_Lengendre积分和牛顿迭代法求NURBS曲线的反函数，已知曲线弧长求弧长对应的点
        /// </summary>
        /// <param name="left">求反函数参数下限</param>
        /// <param name="right">求反函数参数上限</param>
        /// <param name="s">已知弧长</param>
        /// <param name="eps">容许误差</param>
        /// <param name="controlPoints">控制点</param>
        /// <param name="weight">权重</param>
        /// <param name="knots">结点</param>
        /// <param name="degree">阶数</param>
        /// <returns>弧长对应的点</returns>
        internal static double NewtonIteration_SolveNURBSplinePoint(double left, double right, double s, double eps, double[,] controlPoints, double[] knots, double[] weight, int degree)
        {
            // Same Newton scheme as NewtonIteration_SolveBSplinePoint, using NURBS length and
            // speed. This method takes knots before weight, while NURBSplineGuassLengendre takes
            // weight before knots, so the calls below swap them.
            double deta_s = s / NURBSplineGuassLengendre(left, right, controlPoints, weight, knots, degree);
            for (int i = 0; i < 10000; i++)
            {
                double previous_deta_s = deta_s;
                deta_s -= (NURBSplineGuassLengendre(left, deta_s, controlPoints, weight, knots, degree) - s) / NURBSpline_IntegralFunc(controlPoints, degree, knots, weight, deta_s);
                if (Math.Abs(deta_s - previous_deta_s) < eps)
                    return deta_s;
            }
            return Int32.MinValue;
        }
        /// <summary>
        /// 当u区间上的一个特定点时，求NURBS曲线上对应的点
        /// </summary>
        /// <param name="controlPoints">控制点</param>
        /// <param name="degree">阶数</param>
        /// <param name="knots">节点</param>
        /// <param name="weigth">权重</param>
        /// <param name="u">区间上的特定值</param>
        /// <returns>区间上对应的NURBS</returns>
        internal static double[] NURBSpline(double[,] controlPoints, int degree, double[] knots, double[] weigth, double u)
        {
            // Evaluates one NURBS point at u as ΣN·w·P / ΣN·w over the degree+1 basis functions of
            // u's span.
            double[] NURBSpoint = new double[3];
            int span = SpanIndex(knots, u);
            double sum = 0;
            for (int j = span - degree; j <= span; ++j)
            {
                double basic = BasisFun(j, degree, knots, u) * weigth[j];
                NURBSpoint[0] += controlPoints[j, 0] * basic;
                NURBSpoint[1] += controlPoints[j, 1] * basic;
                NURBSpoint[2] += controlPoints[j, 2] * basic;
                sum += basic;
            }
            NURBSpoint[0] /= sum;
            NURBSpoint[1] /= sum;
            NURBSpoint[2] /= sum;
            return NURBSpoint;
        }
        /// <summary>
        /// 绘制NURBS曲线函数
        /// </summary>
        /// <param name="controlPoints">控制点</param>
        /// <param name="degree">阶数</param>
        /// <param name="knots">节点</param>
        /// <param name="deta">划分粒度</param>
        /// <param name="weigth">权重</param>
        /// <param name="test">测试</param>
        /// <returns></returns>
        internal static double[,] NURBSpline(double[,] controlPoints, int degree, double[] knots, double deta, double[] weigth, bool test)
        {
            // Samples a NURBS curve at even arc-length steps of deta, inverting the one-piece
            // Gauss–Legendre length by Newton iteration with tolerance 0.0001; the flag's value is
            // not read. Unlike the parameter-stepping overload, the last row keeps its computed
            // point and is not replaced by the last control point.
            int n = controlPoints.Length / 3;
            double totalLength = NURBSplineGuassLengendre(knots[degree], knots[degree + n - 1], controlPoints, weigth, knots, degree);
            // Example: a length of 2.2 with deta 0.5 gives 4 steps and 5 rows, the last at arc
            // length 2.0.
            int nBasisum = (int)Math.Floor(totalLength / deta);
            double[,] points = new double[nBasisum + 1, 3];//deta,控制现实点的长度可能无法整除，加一要求曲线上倒数第二的长度与整除相等
            double variable;

            for (int i = 0; i <= nBasisum; i++)
            {
                double s = deta * i;
                variable = NewtonIteration_SolveNURBSplinePoint(knots[degree], knots[degree + n - 1], s, 0.0001, controlPoints, knots,  weigth, degree);
                int Span = SpanIndex(knots, variable);
                double sum = 0;
                for (int j = Span - degree; j <= Span; ++j)
                {
                    double basic = BasisFun(j, degree, knots, variable) * weigth[j];
                    points[i, 0] += controlPoints[j, 0] * basic;
                    points[i, 1] += controlPoints[j, 1] * basic;
                    points[i, 2] += controlPoints[j, 2] * basic;
                    sum = sum + basic;
                }
                points[i, 0] = points[i, 0] / sum;
                points[i, 1] = points[i, 1] / sum;
                points[i, 2] = points[i, 2] / sum;
            }
            return points;

        }

        /// <summary>
        /// 计算参数u所在的节点区间。
        /// </summary>
        /// <param name="knots"></param>
        /// <param name="u"></param>
        /// <returns>点对应的下标</returns>
        internal static int SpanIndex(double[] knots, double u)
        {
            // Returns the index i of the knot interval holding u, with knots[i] ≤ u < knots[i+1].
            // Example: knots [0,0,0,0,0.25,0.5,1,1,1,1] and u = 0.3 give 4. At u equal to the last
            // knot, it returns the index just before the first copy of that value, the last
            // non-empty interval, which is 5 in the example.
            if (u == knots[knots.Length - 1]) return LowerBound(knots, u) - 1;
            else return UpperBound(knots, u) - 1;
          
        }

        internal static int UpperBound(double[] vector, double x)
        {
            // Binary search for the first index whose value is greater than x, in the manner of
            // C++ upper_bound; the search starts at index 1, so index 0 is never compared.
            int first = 1, count = vector.Length, i;
            while (count > 0)
            {
                i = (int) Math.Floor((double)count / 2);
                int it = first + i;
                if (!(vector[it] > x)) { first = it + 1; count -= i + 1; }
                else count = i;
            }
            return first;
        }

        internal static int LowerBound(double[] vector, double x)
        {
            // Binary search for the first index whose value is not less than x, also starting at
            // index 1.
            int first = 1, count = vector.Length, i;
            while (count > 0)
            {
                i = (int) Math.Floor((double)count / 2);
                int it = first + i;
                if (vector[it] < x) { first = it + 1; count -= i + 1; }
                else count = i;
            }
            return first;
        }


        internal static Vector<double> Cross(Vector<double> p1,Vector<double>p2, int n = 3)
        {
            // 3D cross product p1 × p2, with only components 0 to 2 written, so n must be at least
            // 3. Example: (0,0,1) × (1,0,0) = (0,1,0), as used for the circle frame.
            Vector<double> result = VectorBuilder.Dense(n);
            result[0] = p1[1] * p2[2] - p1[2]  * p2[1] ;
            result[1] = p2[0] * p1[2] - p2[2] * p1[0];
            result[2] = p1[0] * p2[1] - p1[1] * p2[0] ;
            return result;
        }

        #endregion
    }
}
