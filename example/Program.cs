// Reads a DXF file and prints the areas that DXFWork.GetDxfEntities chains from it.
// Usage: dotnet run --project example -- FILE [deta] [eps]
using System;
using System.Collections.Generic;
using System.Globalization;
using Garretor.DXFParser;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: FILE [deta] [eps]");
    return 2;
}
double deta = args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 0.01;
double eps = args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 0.001;
List<DXFWork.DXFEntityArea> areas = new List<DXFWork.DXFEntityArea>();
int code = DXFWork.GetDxfEntities(args[0], ref areas, deta, eps);
Console.WriteLine($"return code: {code}");
for (int i = 0; i < areas.Count; i++)
{
    DXFWork.DXFEntityArea area = areas[i];
    Console.WriteLine($"area {i}: {(area.IsClose ? "closed" : "open")}, {area.Entities.Count} pieces");
    foreach (DXFWork.DXFEntity piece in area.Entities)
        Console.WriteLine($"  {piece.type}: {piece.points.Count} points, from {piece.points[0]} to {piece.points[^1]}");
}
return code == 1 ? 0 : 1;
