/*
 * Returns a Python artifact's name unchanged, except that "django" is title-cased to "Django".
 */
using ImageResolver.Domain.Syft;

namespace ImageResolver.Domain.PackageNameExtractor.Extractors;

public class PythonNameExtractor : PackageNameExtractor
{
    public override List<string> Names => ["python"];

    public override string ExtractName(SyftArtifact syftPackage, SyftDistro distro)
    {
        if (syftPackage.Name != "django")
            return syftPackage.Name;

        // Writes the title-cased name back onto the artifact, so later readers of the same object
        // also see "Django".
        syftPackage.Name = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(syftPackage.Name);
        return syftPackage.Name;

    }
}
