/*
 * Reads a DXF drawing through netDxf and turns its lines, circles, arcs, splines and 2D and 3D
 * polylines into DXFEntity values, each holding an ordered point list plus movable start and end
 * points. GetDxfEntities drives the work: the six Get readers append to one list, Classify
 * consumes that list and groups entities into chains whose ends lie within eps, and each chain is
 * wrapped in a DXFEntityArea that records whether it closes on itself. While chaining, ClosePoints
 * snaps the touching ends of neighbours to a shared point in the startPoint and endPoint fields
 * only. PointsAdjust then copies those ends into the point lists and restores the direction the
 * chain gave each entity.
 */
using netDxf;
using netDxf.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;

namespace Garretor.DXFParser
{
    public class DXFWork
    {
        /// <summary>
        /// A chain of entities joined end to end in the order Classify built them. The constructor
        /// reads Entities[0], so the list must hold at least one entity.
        /// </summary>
        public struct DXFEntityArea
        {
            public List<DXFEntity> Entities;
            public bool IsClose;
            /// <summary>
            /// Closed when the first point of the first entity and the last point of the last
            /// entity are strictly less than eps apart. With eps 0.001, ends 0.0005 apart count as
            /// closed but ends exactly 0.001 apart do not, although the joins made by IsClose
            /// accept equality.
            /// </summary>
            public DXFEntityArea(List<DXFEntity> entities, double eps)
            {
                Entities = entities;
                var start = Entities[0];
                var end = Entities.Last();
                if ((start.points[0] - end.points.Last()).Modulus() < eps)
                    IsClose = true;
                else IsClose = false;
            }
            /// <summary>
            /// Concatenates the entities' strings. Each one already ends in a newline, so the
            /// result has one line per entity.
            /// </summary>
            public override string ToString()
            {
                string str = "";
                foreach(var entity in Entities)
                {
                    str += entity.ToString();
                }
                return str;
            }
        }
        /// <summary>
        /// Tags each DXFEntity. ployline marks a whole 3D polyline, while 2D polyline segments are
        /// tagged line or arc.
        /// </summary>
        public enum Type
        {
            line,
            circle,
            arc,
            spline,
            ployline,
        }
        /// <summary>
        /// One drawing element reduced to an ordered point list. Because it is a struct holding a
        /// List, copies share the same points list: Reverse or an in-place edit on one copy changes
        /// the points every copy sees, while startPoint and endPoint stay per copy.
        /// </summary>
        public struct DXFEntity
        {
            public readonly Type type;
            public readonly List<Vector3> points;
            public readonly Vector3 normal;
            public readonly Vector3 center;
            public readonly double radius;
            public readonly AciColor color;
            /// <summary>
            /// Unlike points, these two fields are moved by ClosePoints during chaining, so for a
            /// while they can differ from points[0] and the last point. PointsAdjust brings them
            /// back together.
            /// </summary>
            internal Vector3 startPoint;
            internal Vector3 endPoint;

            /// <summary>
            /// Center and radius here come from the chord between the first and last point. For
            /// example, start (0,0) and end (4,0) give center (2,0) and radius 2.
            /// </summary>
            public DXFEntity(Type type, AciColor color, Vector3 n, List<Vector3> p)
            {
                this.type = type;

                // Reverses the caller's list in place when its signed area is positive, so the
                // list handed in is the same one stored in points.
                if (AntiClockWise(p))
                    p.Reverse();
                points = p;
                normal = n;
                startPoint = p[0];
                endPoint = p.Last();

                radius = (endPoint - startPoint).Modulus() / 2;
                center = (startPoint + endPoint) / 2.0;
                this.color = color;
            }
            /// <summary>
            /// Used where the drawing gives center and radius (circles, arcs). They are kept as
            /// given instead of being derived from the chord.
            /// </summary>
            public DXFEntity(Type type, AciColor color, Vector3 n, List<Vector3> p, Vector3 center, double radius)
            {
                this.type = type;

                if (AntiClockWise(p))
                    p.Reverse();
                points = p;
                normal = n;
                startPoint = p[0];
                endPoint = p.Last();
                this.radius = radius;
                this.center = center;
                this.color = color;
            }
            /// <summary>
            /// One line: the type, then the points in order.
            /// </summary>
            public override string ToString()
            {
                return type + ": " + string.Join(" ", points) + Environment.NewLine;
            }
            /// <summary>
            /// Swaps the end fields and flips the shared point list in place. Calling it twice
            /// restores the entity.
            /// </summary>
            internal void Reverse()
            {
                var start = startPoint;
                startPoint = endPoint;
                endPoint = start;
                points.Reverse();
            }
        }
        /// <summary>
        /// Returns whatever code other than 1 FileCheck gives; otherwise it loads the file and
        /// returns 1. Found areas are appended to entitiesAreas, which is not cleared first. deta
        /// is passed on to the spline and 2D polyline readers, and eps is the join and closure
        /// tolerance.
        /// </summary>
        public static int GetDxfEntities(string fileName, ref List<DXFEntityArea> entitiesAreas, double deta = 0.01, double eps = 0.001)
        {
            if (Functions.FileCheck(fileName) != 1)
                return Functions.FileCheck(fileName);
            var dxf = netDxf.DxfDocument.Load(fileName);
            List<DXFEntity> dxfEntities = new List<DXFEntity>();
            // The reader order sets the list order, and Classify starts its first chain from the
            // first entity read.
            GetLines(dxf, dxfEntities);
            GetCircles(dxf, dxfEntities);
            GetArcs(dxf, dxfEntities);
            GetSplines(dxf, dxfEntities, deta);
            GetPolyline2D(dxf, dxfEntities, deta);
            GetPolyline3D(dxf, dxfEntities);
            List<List<DXFEntity>> areas = new List<List<DXFEntity>>();
            // Classify removes every entity from dxfEntities as it places it, so the list is empty
            // afterwards.
            Classify(dxfEntities, ref areas, eps);
            foreach(var list in areas)
            {
                // Classify only makes chains that start with one entity, which satisfies the
                // non-empty rule of DXFEntityArea.
                DXFEntityArea dxfEntityArea = new DXFEntityArea(list, eps);
                entitiesAreas.Add(dxfEntityArea);
            }
            return 1;
        }
        /// <summary>
        /// Sums the trapezoids -0.5*(y1+y2)*(x2-x1) over consecutive points without closing the
        /// path, and returns true for a positive total. For (0,0),(4,0),(4,3),(0,3) the terms are
        /// 0, 0 and 12, so it returns true. For a single point or a path along y = 0 the sum is 0,
        /// so it returns false.
        /// </summary>
        private static bool AntiClockWise(List<Vector3> points)
        {

            double area = 0;         //初始化面积

            for (int i = 0; i < points.Count - 1; i++)
            {
                area = area + -0.5 * (points[i + 1].Y + points[i].Y) * (points[i + 1].X - points[i].X);
            }
            if (area > 0) return true;
            else return false;
        }
        private static void GetLines(DxfDocument dxf, List<DXFEntity> entities)
        {
            List<Line> lines = new List<Line>();
            // Returns early when there are no lines. The other readers go on with an empty list
            // instead, which adds nothing.
            if (dxf.Entities.Lines.Any())
            {
                foreach (var line in dxf.Entities.Lines)
                    lines.Add(line);
            }
            else return;
            // Distinct removes entries that are equal under Line's default equality.
            lines = lines.Distinct().ToList();
            foreach (var line in lines)
            {
                List<Vector3> points = new List<Vector3>();
                points.Add(line.StartPoint);
                points.Add(line.EndPoint);
                // For two points the test is the sign of -0.5*(y1+y2)*(x2-x1). Start (4,1) and end
                // (0,1) give 4, so the ends are swapped to (0,1),(4,1). The constructor then sees
                // the negated value and keeps that order.
                if(AntiClockWise(points))
                {
                    points[0] = line.EndPoint;
                    points[1] = line.StartPoint;
                }
                DXFEntity dxfEntity = new DXFEntity(Type.line, line.Color, line.Normal, points);
                entities.Add(dxfEntity);
            }
        }
        private static void GetCircles(DxfDocument dxf, List<DXFEntity> entities)
        {
            List<Circle> circles = new List<Circle>();
            if (dxf.Entities.Circles.Any())
            {
                foreach (var circle in dxf.Entities.Circles)
                    circles.Add(circle);
            }
            circles = circles.Distinct().ToList();
            foreach (var circle in circles)
            {
                List<Vector3> points = new List<Vector3>();
                // Indexes 0 to 2 are read afterwards, so Get3PointsOfCircle has to hand back at
                // least three points through the ref array.
                var p = new Vector3[1];
                Functions.Get3PointsOfCircle(circle, ref p);
                points.Add(p[0]);
                points.Add(p[1]);
                points.Add(p[2]);
                // Keeps the circle's own center and radius. The three points are what chaining and
                // snapping work on.
                DXFEntity dxfEntity = new DXFEntity(Type.circle, circle.Color, circle.Normal, points, circle.Center, circle.Radius);
                entities.Add(dxfEntity);
            }
        }
        private static void GetArcs(DxfDocument dxf, List<DXFEntity> entities)
        {
            List<Arc> arcs = new List<Arc>();
            if (dxf.Entities.Arcs.Any())
            {
                foreach (var arc in dxf.Entities.Arcs)
                    arcs.Add(arc);
            }
            arcs = arcs.Distinct().ToList();
            foreach (var arc in arcs)
            {
                List<Vector3> points = new List<Vector3>();
                var p = new Vector3[1];
                // As for circles: at least three points must come back, and the arc's own center
                // and radius are kept.
                Functions.Get3PointsOfArc(arc, ref p);
                points.Add(p[0]);
                points.Add(p[1]);
                points.Add(p[2]);
                DXFEntity dxfEntity = new DXFEntity(Type.arc, arc.Color, arc.Normal, points, arc.Center, arc.Radius);
                entities.Add(dxfEntity);
            }
        }
        private static void GetSplines(DxfDocument dxf, List<DXFEntity> entities, double deta = 0.01)
        {
            List<Spline> spls = new List<Spline>();
            if (dxf.Entities.Splines.Any())
            {
                foreach (var spline in dxf.Entities.Splines)
                    spls.Add(spline);
            }
            spls = spls.Distinct().ToList();
            foreach (var spline in spls)
            {
                var p = new Vector3[1];
                // GetSplinePoints fills p through ref, with deta passed on. Every returned point
                // is kept, and center and radius are then derived from the first and last of them.
                Functions.GetSplinePoints(spline, ref p,deta);
                List<Vector3> points = new List<Vector3>();          
                foreach (var point in p)
                    points.Add(point);              
                DXFEntity dxfEntity = new DXFEntity(Type.spline, spline.Color, spline.Normal, points);
                entities.Add(dxfEntity);

            }
        }
        private static void GetPolyline2D(DxfDocument dxf, List<DXFEntity> entities, double deta = 0.01)
        {
            List<Polyline2D> polylines = new List<Polyline2D>();
            if (dxf.Entities.Polylines2D.Any())
            {
                foreach (var polyline2D in dxf.Entities.Polylines2D)
                    polylines.Add(polyline2D);
            }
            polylines = polylines.Distinct().ToList();
            if (dxf.Entities.Polylines2D.Any())
            {
                foreach(var polyline2D in polylines)
                {
                    // Each pair of neighbouring vertices becomes its own entity, so a polyline
                    // with n vertices gives n-1 pieces. A closed polyline also gets its closing
                    // segment, from the last vertex back to the first.
                    for(int i=0;i< polyline2D.Vertexes.Count() - (polyline2D.IsClosed ? 0 : 1); i++)
                    {
                        var p1 = polyline2D.Vertexes[i];
                        // The modulo wraps only for the closing segment of a closed polyline. With
                        // 4 vertices, i = 3 pairs vertex 3 with vertex 0.
                        var p2 = polyline2D.Vertexes[(i + 1) % polyline2D.Vertexes.Count()];
                        Type type;
                        // A zero bulge marks a straight segment, and any other bulge is tagged
                        // arc. The chord-based constructor is still used, so center and radius
                        // come from the chord, not from the bulge.
                        if (p1.Bulge == 0)
                            type = Type.line;
                        else
                            type = Type.arc;
                        // GetLwPolyLine returns the points for one segment, with deta passed on.
                        var p = Functions.GetLwPolyLine(p1, p2, deta);
                        DXFEntity dxfEntity = new DXFEntity(type,polyline2D.Color,polyline2D.Normal,p);
                        entities.Add(dxfEntity);
                    }
                }
            }
        }
        private static void GetPolyline3D(DxfDocument dxf, List<DXFEntity> entities)
        {
            List<Polyline3D> polylines = new List<Polyline3D>();
            if (dxf.Entities.Polylines3D.Any())
            {
                foreach (var polyline3D in dxf.Entities.Polylines3D)
                    polylines.Add(polyline3D);
            }
            polylines = polylines.Distinct().ToList();
            // Each 3D polyline stays one entity holding its vertices in order. It is not split
            // into segments as in GetPolyline2D, and IsClosed is not read here.
            foreach (var polyline3D in polylines)
            {
                   var p = new List<Vector3>();
                foreach (var point in polyline3D.Vertexes)
                    p.Add(point);
                    DXFEntity dxfEntity = new DXFEntity(Type.ployline, polyline3D.Color, polyline3D.Normal, p);
                    entities.Add(dxfEntity);
            }
        }
        //判断两个图元是否相连，不连接返回0，尾首相连返回1，尾尾相连返回2，首尾相连返回-1，首首相连返回-2
        private static int IsClose(DXFEntity entity_1, DXFEntity entity_2, double eps)
        {
            // Tests the four pairings in a fixed order and returns the first that lies within eps,
            // inclusive. When entity_2 is shorter than eps, both of its ends can qualify, and the
            // tail-to-head result wins. It reads the point lists, not the movable startPoint and
            // endPoint fields.
            if ((entity_1.points.Last() - entity_2.points[0]).Modulus() <= eps)
                return 1;        //尾首相连
            else if ((entity_1.points.Last() - entity_2.points.Last()).Modulus() <= eps)
                return 2;        //尾尾相连
            else if ((entity_1.points[0] - entity_2.points.Last()).Modulus() <= eps)
                return -1;        //首尾相连
            else if ((entity_1.points[0] - entity_2.points[0]).Modulus() <= eps)
                return -2;        //首首相连
            else return 0;       //不连接
        }
        /// <summary>
        /// Returns the same codes as the other overload but compares the startPoint and endPoint
        /// fields, so it sees ends already moved by ClosePoints. dis is written only on a match and
        /// otherwise keeps its value.
        /// </summary>
        private static int IsClose(DXFEntity entity_1, DXFEntity entity_2, double eps, ref double dis)
        {
            if ((entity_1.endPoint - entity_2.startPoint).Modulus() <= eps)
            {
                dis = (entity_1.endPoint - entity_2.startPoint).Modulus();
                return 1;        //尾首相连
            }
            else if ((entity_1.endPoint - entity_2.endPoint).Modulus() <= eps)
            {
                dis = (entity_1.endPoint - entity_2.endPoint).Modulus();
                return 2;        //尾尾相连
            }
            else if ((entity_1.startPoint - entity_2.endPoint).Modulus() <= eps)
            {
                dis = (entity_1.startPoint - entity_2.endPoint).Modulus();
                return -1;        //首尾相连
            }
            else if ((entity_1.startPoint - entity_2.startPoint).Modulus() <= eps)
            {
                dis = (entity_1.startPoint - entity_2.startPoint).Modulus();
                return -2;        //首首相连
            }
            else return 0;       //不连接
        }
        //图元遍历分类函数
        private static void Classify(List<DXFEntity> dxfEntities, ref List<List<DXFEntity>> entitiesAreas, double eps = 0.0001)
        {
            // range walks the chains made so far, and newest is the index of the newest chain.
            int range;
            int newest = 0;
            // The ref list is replaced, so the caller always gets a fresh list, which is empty
            // when there is no input.
            entitiesAreas = new List<List<DXFEntity>>();
            if (dxfEntities.Count == 0)
                return;
            bool matched;
            List<DXFEntity> dxfEntitiesTemp = new List<DXFEntity>();
            dxfEntitiesTemp.Add(dxfEntities[0]);
            entitiesAreas.Add(dxfEntitiesTemp);
            // n is taken before the first removal. Each of the n-1 passes places exactly one
            // entity, either by joining it to a chain or by starting a new chain. So at the start
            // of pass i exactly n-i entities remain, and dxfEntities[0] below always exists.
            var n = dxfEntities.Count;
            dxfEntities.RemoveAt(0);
            for (int i= 1; i < n; i++)
            {
                matched = false;
                for (int j = 0; j < dxfEntities.Count; j++)
                {
                    range = 0;
                    // Each remaining candidate is tried against every chain, tail first, then
                    // head. The first fit ends the pass, so a candidate joins only one chain and
                    // chains are never merged with each other.
                    for (; range <= newest; range++)
                    {
                        // For a one-entity chain both indexes are 0, so that entity is tried twice
                        // and any of the four joins is allowed.
                        int[] indexs = new int[] { entitiesAreas[range].Count - 1,0 };
                        foreach (var index in indexs)
                        {
                            var entity_1 = entitiesAreas[range][index];
                            // Matching reads the point lists, which keep their original ends until
                            // PointsAdjust runs. Later joins are therefore judged on unsnapped
                            // coordinates.
                            int isClose = IsClose(entity_1, dxfEntities[j], eps);
                            if (isClose == 1)
                            {
                                // Codes 1 and 2 concern the tested entity's end, so they count
                                // only at the chain's tail unless the chain has one entity.
                                // Otherwise the loop moves on to the next index.
                                if (index == 0 && entitiesAreas[range].Count != 1)
                                    continue;
                                DXFEntity dXFEntity = dxfEntities[j];
                                ClosePoints(ref entity_1, ref dXFEntity, isClose);
                                entitiesAreas[range][index] = entity_1;
                                entitiesAreas[range].Add(dXFEntity);
                                matched = true;
                            }
                            else if (isClose == 2)
                            {
                                if (index == 0 && entitiesAreas[range].Count != 1)
                                    continue;
                                DXFEntity dXFEntity = dxfEntities[j];
                                ClosePoints(ref entity_1, ref dXFEntity, isClose);
                                entitiesAreas[range][index] = entity_1;
                                // ClosePoints moved the candidate's endPoint, and Reverse makes
                                // that moved point its startPoint so it follows the chain's end.
                                dXFEntity.Reverse();
                                entitiesAreas[range].Add(dXFEntity);
                                matched = true;
                            }
                            else if (isClose == -1)
                            {
                                // Codes -1 and -2 concern the tested entity's start, so they count
                                // only at the chain's head, or when the chain has one entity.
                                if (index != 0 && entitiesAreas[range].Count != 1)
                                    continue;
                                DXFEntity dXFEntity = dxfEntities[j];
                                ClosePoints(ref entity_1, ref dXFEntity, isClose);
                                entitiesAreas[range][index] = entity_1;
                                // The chain's head meets the candidate's end, so the candidate
                                // goes in front unchanged.
                                entitiesAreas[range].Insert(0, dXFEntity);
                                matched = true;
                            }
                            else if (isClose == -2)
                            {
                                if (index != 0 && entitiesAreas[range].Count != 1)
                                    continue;
                                DXFEntity dXFEntity = dxfEntities[j];
                                ClosePoints(ref entity_1, ref dXFEntity, isClose);
                                entitiesAreas[range][index] = entity_1;
                                // Head meets head, so the candidate is turned round so that its
                                // moved start becomes the end touching the chain.
                                dXFEntity.Reverse();
                                entitiesAreas[range].Insert(0, dXFEntity);
                                matched = true;
                            }
                            if (matched)
                                break;
                        }
                        if (matched)
                        {
                            // The candidate is removed by index j only after its search stops, so
                            // no index shifts mid-search.
                            dxfEntities.RemoveAt(j);
                            break;
                        }
                    }
                    if (matched)
                        break;
                }
                // When nothing attaches, the next leftover entity starts a new chain.
                if (!matched)
                {
                    // newest grows with each new chain, so later passes search that chain too.
                    newest++;
                    dxfEntitiesTemp = new List<DXFEntity>();
                    dxfEntitiesTemp.Add(dxfEntities[0]);
                    entitiesAreas.Add(dxfEntitiesTemp);
                    dxfEntities.RemoveAt(0);
                }
            }
            // Writes the moved join points back into each entity's point list and builds it again,
            // in the direction the chain gave it.
            foreach(var list in entitiesAreas)
            {
                for(int i=0;i<list.Count;i++)
                {
                    var entity = list[i];
                    PointsAdjust(ref entity);
                    // RemoveAt followed by Insert at the same index replaces the entry and keeps
                    // the chain order.
                    list.RemoveAt(i);
                    list.Insert(i, entity);
                }
            }
        }
        //DXFEntity添加到List<DXFEntity>的方法，
        private static int AddToList(List<DXFEntity> entities, DXFEntity e, double eps)
        {
            List<DXFEntity> tempEntities = new List<DXFEntity>();
            if (entities.Count == 0)
                entities.Add(e);
            if (AntiClockWise(e.points))
                e.Reverse();
            double[] disS = new double[entities.Count];
            for (int j = 0; j < entities.Count; j++)
            {
                if (j == 0)
                {
                }
            }
            //一般图元处理
            if (e.points.Count == 0)
                return 0;
            else return 1;
        }
        //图元角点匹配函数
        private static void ClosePoints(ref DXFEntity e1, ref DXFEntity e2, int isClose)
        {
            // Two lines are snapped to where they cross, or to the midpoint of their near ends
            // when they are not coplanar. Any other pair of kinds is snapped to the midpoint of
            // the near ends. Only startPoint and endPoint of the two ref copies change, and the
            // caller writes them back.
            if (e1.type == Type.line && e2.type == Type.line)
            {
                // Returns unchanged when the two structs compare equal field by field.
                if (e1.Equals(e2))
                    return;
                // ab runs from e1's start to e2's start, and d1 and d2 are unit directions from
                // each line's end to its start. Below, only an exactly zero cross product of d1
                // and d2 counts as parallel.
                var ab = Functions.VectorBuilder.DenseOfArray((e2.startPoint - e1.startPoint).ToArray());
                var d1 = Functions.VectorBuilder.DenseOfArray(new[] { e1.startPoint.X - e1.endPoint.X, e1.startPoint.Y - e1.endPoint.Y, e1.startPoint.Z - e1.endPoint.Z });
                d1 = d1.Normalize(2);
                var d2 = Functions.VectorBuilder.DenseOfArray(new[] { e2.startPoint.X - e2.endPoint.X, e2.startPoint.Y - e2.endPoint.Y, e2.startPoint.Z - e2.endPoint.Z });
                d2 = d2.Normalize(2);
                //二直线平行检测
                if (Functions.Cross(d1, d2, 3).Equals(Functions.VectorBuilder.DenseOfArray(new double[3])))
                {
                    // Parallel lines have no meeting point, so their ends stay where they are.
                }
                //二直线不平行
                else
                {
                    // With rows ab, d1 and d2, rank 3 means the lines do not lie in one plane and
                    // cannot meet, while rank 2 means they are coplanar and cross. When every Z is
                    // 0, all three rows have zero Z, so rank 3 cannot occur and the crossing
                    // branch is taken.
                    var solveMatrix = Functions.MatrixBuilder.DenseOfRowVectors(new[] { ab, d1, d2 });
                    //求取最小交点坐标
                    if (solveMatrix.Rank() == 3)
                    {
                        if (isClose == 1)
                        {
                            // Both ends move to the midpoint of the two near ends.
                            e1.endPoint = (e1.endPoint + e2.startPoint) / 2;
                            e2.startPoint = e1.endPoint;
                        }
                        else if (isClose == 2)
                        {
                            e1.endPoint = (e1.endPoint + e2.endPoint) / 2;
                            e2.endPoint = e1.endPoint;
                        }
                        else if (isClose == -1)
                        {
                            e1.startPoint = (e1.startPoint + e2.endPoint) / 2;
                            e2.endPoint = e1.startPoint;
                        }
                        else if (isClose == -2)
                        {
                            // Gives the same result as the other cases; here e2 is set first and
                            // copied to e1.
                            e2.startPoint = (e1.startPoint + e2.startPoint) / 2;
                            e1.startPoint = e2.startPoint;
                        }
                    }
                    //求取最小二乘解
                    else if (solveMatrix.Rank() == 2)
                    {
                        // Solves e1.start + t*d1 = e2.start + s*d2 for t and s by the normal
                        // equations. For example, e1 (0,0,0)-(2,0,0) and e2 (2,0.001,0)-(2,3,0)
                        // give d1 (-1,0,0), d2 (0,-1,0), t = -2, s = 0.001 and matchPoint (2,0,0).
                        var a = Functions.MatrixBuilder.DenseOfColumnVectors(new[] { d1, -d2 });
                        var b = Functions.VectorBuilder.DenseOfArray((e2.startPoint - e1.startPoint).ToArray());
                        var solve = (a.Transpose() * a).Inverse() * a.Transpose() * b;
                        var matchPoint = Functions.VectorBuilder.DenseOfArray(e1.startPoint.ToArray()) + d1 * solve[0];
                        // The near ends chosen by isClose both move to the crossing, so in that
                        // example e1's end and e2's start both become (2,0,0).
                        if (isClose == 1)
                        {
                            e1.endPoint = new Vector3(matchPoint.ToArray());
                            e2.startPoint = new Vector3(matchPoint.ToArray());
                        }
                        else if (isClose == 2)
                        {
                            e1.endPoint = new Vector3(matchPoint.ToArray());
                            e2.endPoint = new Vector3(matchPoint.ToArray());
                        }
                        else if (isClose == -1)
                        {
                            e1.startPoint = new Vector3(matchPoint.ToArray());
                            e2.endPoint = new Vector3(matchPoint.ToArray());
                        }
                        else if (isClose == -2)
                        {
                            e2.startPoint = new Vector3(matchPoint.ToArray());
                            e1.startPoint = new Vector3(matchPoint.ToArray());
                        }
                    }
                }
            }
            //非线性图元的处理
            else
            {
                // Both ends move to the midpoint of the two near ends.
                if (isClose == 1)
                {
                    e1.endPoint = (e1.endPoint + e2.startPoint) / 2;
                    e2.startPoint = e1.endPoint;
                }
                else if (isClose == 2)
                {
                    e1.endPoint = (e1.endPoint + e2.endPoint) / 2;
                    e2.endPoint = e1.endPoint;
                }
                else if (isClose == -1)
                {
                    e1.startPoint = (e1.startPoint + e2.endPoint) / 2;
                    e2.endPoint = e1.startPoint;
                }
                else if (isClose == -2)
                {
                    e1.startPoint = (e1.startPoint + e2.startPoint) / 2;
                    e2.startPoint = e1.startPoint;
                }
            }
        }
        //图元阶段点调整
        private static void PointsAdjust(ref DXFEntity e)
        {
            // The chain's start is remembered before the constructor can reverse the list again.
            var start = e.startPoint;
            {
                // Copies the snapped ends into the point list, which is the same list the entity
                // holds, and rebuilds the entity. Circles fit none of the kinds, so their point
                // list stays as it was.
                if (e.type == Type.line)
                {
                    var p = e.points;
                    p[0] = e.startPoint;
                    p[1] = e.endPoint;
                    // For ends (4,1),(0,1) the area is 4, so the constructor flips them to
                    // (0,1),(4,1). The start then no longer equals the remembered (4,1), and the
                    // final Reverse restores (4,1),(0,1).
                    e = new DXFEntity(e.type, e.color, e.normal, p);
                }
                if (e.type == Type.arc)
                {
                    var p = e.points;
                    p[0] = e.startPoint;
                    // Arcs keep three points, of which only the first and third are ends. The kept
                    // center and radius are not recomputed.
                    p[2] = e.endPoint;
                    e = new DXFEntity(e.type, e.color, e.normal, p, e.center, e.radius);
                }
                if (e.type == Type.spline)
                {
                    var p = e.points;
                    p[0] = e.startPoint;
                    p[e.points.Count - 1] = e.endPoint;
                    // For splines the chord-based center and radius are derived again from the
                    // moved ends.
                    e = new DXFEntity(e.type, e.color, e.normal, p);
                }
                if (e.type == Type.ployline)
                {
                    var p = e.points;
                    p[0] = e.startPoint;
                    p[e.points.Count - 1] = e.endPoint;
                    e = new DXFEntity(e.type, e.color, e.normal, p);
                }
            }
            // The constructor flips a piece by its orientation. Turn it back to the chain's
            // direction.
            if (!e.startPoint.Equals(start))
                e.Reverse();
        }
    }
}
