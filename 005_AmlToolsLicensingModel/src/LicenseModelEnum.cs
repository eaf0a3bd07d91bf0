/*
 * Names license tiers, with implicit values Premium 0, Plus 1 and Free 2.
 */
namespace Aml.Tools.Licensing.Model;

public enum LicenseModelEnum
{
    Premium,
    Plus,
    Free,
}
