namespace netExtensionLib.Ga
{
    /// <summary>
    /// Генетическая функция
    /// </summary>
    /// <param name="values">входные значения</param>
    /// <returns>Результат для оценки</returns>
    public delegate double GAFunction(double[] values);
}
