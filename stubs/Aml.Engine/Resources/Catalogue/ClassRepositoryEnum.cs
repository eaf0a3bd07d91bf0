// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using Aml.Engine.CAEX;

namespace Aml.Engine.Resources.Catalogue
{
    /// <summary>
    /// The kind of classes a class repository indexes. The editor names the four class kinds in
    /// several ways; the names of one kind are one value.
    /// </summary>
    public enum ClassRepositoryEnum
    {
        System,
        Role,
        Interface,
        Attribute,
        Local,
        NumLookupTable,

        SystemUnitClass = System,
        SystemUnits = System,
        RoleClass = Role,
        Roles = Role,
        Interfaces = Interface,
        AttributeType = Attribute,
        AttributeTypes = Attribute
    }

    public static class ClassRepositoryEnumExtension
    {
        /// <summary>
        /// The name of the JSON file in the class catalogue folder that holds a repository of
        /// this kind.
        /// </summary>
        public static string ClassRepositoryFileName(this ClassRepositoryEnum repositoryType) => repositoryType switch
        {
            ClassRepositoryEnum.System => "SystemUnitClassRepository.json",
            ClassRepositoryEnum.Role => "RoleClassRepository.json",
            ClassRepositoryEnum.Interface => "InterfaceClassRepository.json",
            ClassRepositoryEnum.Attribute => "AttributeTypeRepository.json",
            ClassRepositoryEnum.NumLookupTable => "NumLookupTable.json",
            _ => "LocalRepository.json"
        };

        /// <summary>
        /// The repository kind of the classes that a CAEX object is or holds: a class, or a library
        /// of classes, of one of the four kinds; Local for any other object.
        /// </summary>
        public static ClassRepositoryEnum ClassRepository(this CAEXObject caexObject) => ClassRepositoryFromType(caexObject?.GetType());

        /// <summary>
        /// The repository kind of the classes of a CAEX type: a class type, or a library type of
        /// classes, of one of the four kinds; Local for any other type.
        /// </summary>
        public static ClassRepositoryEnum ClassRepositoryFromType(Type caexType)
        {
            bool Is<T1, T2>() => typeof(T1).IsAssignableFrom(caexType) || typeof(T2).IsAssignableFrom(caexType);
            return caexType == null ? ClassRepositoryEnum.Local
                : Is<SystemUnitFamilyType, SystemUnitClassLibType>() ? ClassRepositoryEnum.System
                : Is<RoleFamilyType, RoleClassLibType>() ? ClassRepositoryEnum.Role
                : Is<InterfaceFamilyType, InterfaceClassLibType>() ? ClassRepositoryEnum.Interface
                : Is<AttributeFamilyType, AttributeTypeLibType>() ? ClassRepositoryEnum.Attribute
                : ClassRepositoryEnum.Local;
        }
    }
}
