/*
 * Signals an RPM parse failure, carrying only a message and no inner exception.
 */
namespace ImageResolver.BusinessLogic.PackageExtractor.Strategies.Rpm;

public class RpmParserException(string message) : Exception(message);
