namespace netExtensionLib.Equations
{
    /// <summary>
    /// Функция ограничения корня
    /// </summary>
    public delegate double RootLimiter(double x);
}
