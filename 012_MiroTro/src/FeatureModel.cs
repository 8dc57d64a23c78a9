namespace MiroTro
{
    /// <summary>
    /// One selectable feature of a bundle package, listed in PackageModel.Features.
    /// </summary>
    public class FeatureModel
    {
    }
}
