// Whether a room outline follows the wall openings or passes straight across them.
public enum OutlineType
{
    IgnoreOpenings,
    IncludeOpenings
}
