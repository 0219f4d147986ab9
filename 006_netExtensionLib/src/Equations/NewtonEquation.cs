namespace netExtensionLib.Equations
{
    /// <summary>
    /// Уравнение
    /// </summary>
    public delegate double NewtonEquation(params double[] x);
}
