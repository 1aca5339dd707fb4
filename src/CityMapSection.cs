/// <summary>
/// The parts of a city map piece: its centre and the road towards each side (indexes of whiteImages).
/// </summary>
public enum CityMapSection
{
    xCenter,
    xTop,
    xRight,
    xBottom,
    xLeft
}
