namespace SyviRa.SwWorker.Services;

/// <summary>Rectangle aligné sur les axes (en mètres) sur une feuille de mise en plan.</summary>
/// <remarks>Structure valeur : aucune allocation.</remarks>
internal readonly record struct SheetRect(double X0, double Y0, double X1, double Y1)
{
    /// <summary>Tolerance commune aux comparaisons de rectangles ; couvre l'erreur d'arrondi.</summary>
    private const double Epsilon = 1e-7;

    /// <summary>
    /// The primary constructor does not order the corners, so this is negative when X1 &lt; X0.
    /// Build through Around when the corner order is unknown, because Holds compares these values
    /// directly.
    /// </summary>
    internal double Width => X1 - X0;

    /// <summary>
    /// This can be negative for the same reason as Width.
    /// </summary>
    internal double Height => Y1 - Y0;

    /// <summary>
    /// This is the midpoint and does not depend on corner order. For X0 = 0.1 and X1 = 0.3, it
    /// gives 0.2.
    /// </summary>
    internal double CenterX => (X0 + X1) / 2;

    internal double CenterY => (Y0 + Y1) / 2;

    /// <summary>Rectangle borne aux points donnes, quel que soit leur ordre d'angle.</summary>
    internal static SheetRect Around(double x0, double y0, double x1, double y1)
        => new(Math.Min(x0, x1), Math.Min(y0, y1), Math.Max(x0, x1), Math.Max(y0, y1));

    /// <summary>Vrai si les deux rectangles empietent l'un sur l'autre ; un simple contact de
    /// bord (cote a cote, sans recouvrement) ne vaut pas chevauchement.</summary>
    internal bool Overlaps(SheetRect other)
        => X0 < other.X1 - Epsilon && other.X0 < X1 - Epsilon
            && Y0 < other.Y1 - Epsilon && other.Y0 < Y1 - Epsilon;

    /// <summary>Vrai si ce rectangle est au moins aussi etendu que l'autre en chaque axe.</summary>
    internal bool Holds(SheetRect other)
        => Width >= other.Width - Epsilon && Height >= other.Height - Epsilon;

    /// <summary>Vrai si l'autre rectangle tient entierement dans celui-ci, bords compris
    /// (tolerance <see cref="Epsilon"/>).</summary>
    internal bool Contains(SheetRect other)
        => other.X0 >= X0 - Epsilon && other.Y0 >= Y0 - Epsilon
            && other.X1 <= X1 + Epsilon && other.Y1 <= Y1 + Epsilon;

    /// <summary>Rectangle agrandi de <paramref name="margin"/> sur le pourtour.</summary>
    internal SheetRect Inflate(double margin)
        => new(X0 - margin, Y0 - margin, X1 + margin, Y1 + margin);

    /// <summary>Plus petit rectangle contenant les deux.</summary>
    internal SheetRect Union(SheetRect other)
        => new(Math.Min(X0, other.X0), Math.Min(Y0, other.Y0), Math.Max(X1, other.X1), Math.Max(Y1, other.Y1));

    /// <summary>
    /// Coordinates are stored in metres and printed in millimetres with at most one decimal, so
    /// 0.0254 m prints as 25.4 and 0.1 m as 100.
    /// </summary>
    public override string ToString()
        => $"[{X0 * 1000:0.#}, {Y0 * 1000:0.#}]-[{X1 * 1000:0.#}, {Y1 * 1000:0.#}] mm";
}
