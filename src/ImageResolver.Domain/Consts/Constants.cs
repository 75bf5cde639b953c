/*
 * Shared string keys for image parts (registry, repository, repo, tag, several name variants, full
 * name) plus the templates folder name. Each is a read-only static string.
 */
namespace ImageResolver.Domain.Consts;

public static class Constants
{
    public static readonly string TemplatesFolderName = "templates";
    public static readonly string Tag = "tag";
    public static readonly string Registry = "registry";
    public static readonly string Repository = "repository";
    public static readonly string Repo = "repo";
    public static readonly string Fullname = "fullname";
    public static readonly string ImageName = "imagename";
    public static readonly string Name = "name";
    public static readonly string ImageFullName = "ImageFullName";
}
