/*
 * Setting for the S3 bucket name, with a default name.
 */
using Peldera.Infra;

namespace ImageResolver.Domain;

public interface IS3Configuration
{
    [ConfigurationOptions(DefaultValue = "image-resolver-bucket-name",AllowDefault = true)]
    public string BucketName {get;set;}
}
