// This project's stand-in for the netDxf library: the entities that src/ reads, built from the
// group codes of their DXF records.
using System;
using System.Collections.Generic;
using System.Linq;

namespace netDxf.Entities
{
    /// <summary>What every entity carries: its colour (62) and its normal (210/220/230).</summary>
    public abstract class EntityBase
    {
        internal EntityBase(Groups groups)
        {
            Color = new AciColor((short)groups.Real(62, 256));
            Normal = groups.Point(210) ?? new Vector3(0, 0, 1);
        }

        public AciColor Color { get; }
        public Vector3 Normal { get; }

        /// <summary>
        /// Turns a point of the entity's own coordinate system into world coordinates by the
        /// arbitrary-axis rule; the default normal (0,0,1) leaves it as it is.
        /// </summary>
        internal Vector3 ToWorld(Vector3 point)
        {
            Vector3 n = Normal;
            n.Normalize();
            Vector3 ax = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? Cross(new Vector3(0, 1, 0), n) : Cross(new Vector3(0, 0, 1), n);
            ax.Normalize();
            Vector3 ay = Cross(n, ax);
            return ax * point.X + ay * point.Y + n * point.Z;
        }

        private static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    }

    public class Line : EntityBase
    {
        internal Line(Groups groups) : base(groups)
        {
            StartPoint = groups.Point(10) ?? default;
            EndPoint = groups.Point(11) ?? default;
        }

        public Vector3 StartPoint { get; }
        public Vector3 EndPoint { get; }
    }

    public class Circle : EntityBase
    {
        internal Circle(Groups groups) : base(groups)
        {
            Center = ToWorld(groups.Point(10) ?? default);
            Radius = groups.Real(40, 0);
        }

        /// <summary>In world coordinates.</summary>
        public Vector3 Center { get; }
        public double Radius { get; }
    }

    public class Arc : EntityBase
    {
        internal Arc(Groups groups) : base(groups)
        {
            Center = ToWorld(groups.Point(10) ?? default);
            Radius = groups.Real(40, 0);
            StartAngle = groups.Real(50, 0);
            EndAngle = groups.Real(51, 0);
        }

        /// <summary>In world coordinates.</summary>
        public Vector3 Center { get; }
        public double Radius { get; }
        /// <summary>In degrees.</summary>
        public double StartAngle { get; }
        public double EndAngle { get; }
    }

    public enum SplineCreationMethod
    {
        FitPoints,
        ControlPoints,
    }

    public enum SplineKnotParameterization
    {
        FitChord,
        FitCentripetal,
        FitUniform,
        FitCustom,
    }

    public class SplineVertex
    {
        public SplineVertex(Vector3 position, double weight)
        {
            Position = position;
            Weight = weight;
        }

        public Vector3 Position { get; }
        public double Weight { get; }
    }

    public class Spline : EntityBase
    {
        internal Spline(Groups groups) : base(groups)
        {
            Degree = (short)groups.Real(71, 3);
            Knots = groups.Reals(40);
            List<double> weights = groups.Reals(41);
            ControlPoints = groups.Points(10).Select((p, i) => new SplineVertex(p, i < weights.Count ? weights[i] : 1)).ToList();
            FitPoints = groups.Points(11);
            StartTangent = groups.Point(12);
            EndTangent = groups.Point(13);
            CreationMethod = FitPoints.Count > 0 ? SplineCreationMethod.FitPoints : SplineCreationMethod.ControlPoints;
        }

        public short Degree { get; }
        public List<double> Knots { get; }
        public List<SplineVertex> ControlPoints { get; }
        public List<Vector3> FitPoints { get; }
        public Vector3? StartTangent { get; }
        public Vector3? EndTangent { get; }
        public SplineCreationMethod CreationMethod { get; }
        /// <summary>DXF has no group code for it.</summary>
        public SplineKnotParameterization KnotParameterization { get; } = SplineKnotParameterization.FitChord;
    }

    public class Polyline2DVertex
    {
        public Polyline2DVertex(Vector2 position, double bulge)
        {
            Position = position;
            Bulge = bulge;
        }

        public Vector2 Position { get; }
        public double Bulge { get; }
    }

    /// <summary>An LWPOLYLINE.</summary>
    public class Polyline2D : EntityBase
    {
        internal Polyline2D(Groups groups) : base(groups)
        {
            List<Vector3> positions = groups.Points(10);
            // A bulge (42) follows the vertex it belongs to.
            double[] bulges = new double[positions.Count];
            int seen = 0;
            foreach ((int code, string value) in groups)
            {
                if (code == 10)
                    seen++;
                else if (code == 42 && seen > 0)
                    bulges[seen - 1] = Groups.Parse(value);
            }
            Vertexes = positions.Select((p, i) => new Polyline2DVertex(new Vector2(p.X, p.Y), bulges[i])).ToList();
            IsClosed = ((int)groups.Real(70, 0) & 1) != 0;
            Elevation = groups.Real(38, 0);
        }

        public List<Polyline2DVertex> Vertexes { get; }
        public bool IsClosed { get; }
        public double Elevation { get; }
    }

    /// <summary>A POLYLINE with flag 8, with the positions of its VERTEX records.</summary>
    public class Polyline3D : EntityBase
    {
        internal Polyline3D(List<Groups> vertexes, Groups groups) : base(groups)
        {
            // Only each VERTEX position, group 10, is read; the POLYLINE's group 70 flags are not,
            // so this stub has no IsClosed, unlike netDxf's Polyline3D, which has one.
            Vertexes = vertexes.Select(v => v.Point(10) ?? default).ToList();
        }

        public List<Vector3> Vertexes { get; }
    }
}
