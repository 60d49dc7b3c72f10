/// <summary>
/// Mutable pair of integer X and Y values with public fields.
/// </summary>
internal struct Coordinate
{
   public int X;

   public int Y;
}
