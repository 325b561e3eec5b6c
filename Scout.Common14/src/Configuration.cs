/*
 * Build target, build configuration and language enums; Name and Suffix give each build value a
 * label and a suffix, null for x86 and Release.
 */
namespace Scout.Common14
{
  public enum eTarget
  {
    [Name("x86"), Suffix(null)]
    x86,
    [Name("x64"), Suffix("x64")]
    x64
  }

  public enum eConfiguration
  {
    [Name("Release"), Suffix(null)]
    Release,
    [Name("Debug"), Suffix("debug")]
    Debug
  }

  public enum eLanguage
  {
    /// <summary>
    /// unknown is value 0, the default of an unset field.
    /// </summary>
    unknown,
    [System.ComponentModel.Description("Français")]
    French,
    [System.ComponentModel.Description("English")]
    English
  }

}
