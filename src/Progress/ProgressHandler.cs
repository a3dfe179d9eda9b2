namespace Configurator.Progress
{
    /// <param name="progressPercentage">a value between 0 and 100</param>
    public delegate void ProgressHandler(double progressPercentage);

    public delegate void ProgressDescriptionHandler(string description);
}
