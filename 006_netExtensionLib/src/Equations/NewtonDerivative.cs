namespace netExtensionLib.Equations
{
    /// <summary>
    /// Производная
    /// </summary>
    public delegate double NewtonDerivative(int index, params double[] x);
}
