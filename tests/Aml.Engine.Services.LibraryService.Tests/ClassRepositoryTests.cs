/*
 * Builds a ClassRepository of system unit classes from the plant library. It checks exact lookups,
 * near-miss searches under each StringComparisonAlgorithm, and a save and load round trip. Search
 * sets the repository's algorithm before each query, so the algorithm is repository state that
 * must be chosen ahead of SearchSimilar. maxCost limits how far a found name may be from the
 * query.
 */
using Aml.Engine.Resources.Catalogue;

namespace Aml.Engine.Services.LibraryService.Tests
{
    /// <summary>
    /// The class index built from a small CAEX library: exact hits, near misses by each search
    /// kind, and saving and loading.
    /// </summary>
    public class ClassRepositoryTests
    {
        private static ClassRepository PlantRepository()
        {
            var repository = new ClassRepository(ClassRepositoryEnum.System);
            // AddClasses reports success; the role repository below shows it returns false when
            // the library does not suit the repository's kind.
            Assert.True(repository.AddClasses(LibraryShare.Plant().SystemUnitClassLib.First()));
            return repository;
        }

        private static IEnumerable<string> Search(ClassRepository repository, StringComparisonAlgorithmEnum algorithm, string name, int maxCost)
        {
            repository.StringComparisonAlgorithm = algorithm;
            return repository.SearchSimilar(name, maxCost).Select(i => i.ClassName);
        }

        [Fact]
        public void ClassesAreFoundExactlyAndByEachSearchKind()
        {
            var repository = PlantRepository();

            // With cost 0 the match is exact but ignores case, so PUMP finds Pump.
            var pump = Assert.Single(repository.SearchSimilar("PUMP", 0));
            Assert.Equal(("PlantLib/Pump", "id-pump", "PlantLib", "1.0.0"), (pump.CaexPath, pump.ID, pump.LibraryName, pump.LibraryVersion));
            // Centrifugal is found by its own name, and its BasePath is Pump's CAEX path.
            Assert.Equal("PlantLib/Pump", repository.SearchSimilar("Centrifugal", 0).Single().BasePath);

            // valves is one deletion away from Valve once case is ignored, so cost 1 finds it;
            // valueless is too far from every class name.
            Assert.Equal(new[] { "Valve" }, Search(repository, StringComparisonAlgorithmEnum.Levensthein, "valves", 1));
            Assert.Empty(Search(repository, StringComparisonAlgorithmEnum.Levensthein, "valueless", 1));
            // PhoneticFuzzy matches censor to Sensor within cost 2.
            Assert.Equal(new[] { "Sensor" }, Search(repository, StringComparisonAlgorithmEnum.PhoneticFuzzy, "censor", 2));
            // centri finds Centrifugal as a prefix, but a one-letter query finds nothing at the
            // same cost.
            Assert.Equal(new[] { "Centrifugal" }, Search(repository, StringComparisonAlgorithmEnum.StringMatching, "centri", 2));
            Assert.Empty(Search(repository, StringComparisonAlgorithmEnum.StringMatching, "c", 2));
        }

        [Fact]
        public void APrefixSearchFindsLongerNamesBelowAStoredName()
        {
            var library = LibraryShare.Plant().SystemUnitClassLib.First();
            // PumpStation is appended before the repository is built, so it is indexed with the
            // rest.
            library.SystemUnitClass.Append("PumpStation");
            var repository = new ClassRepository(ClassRepositoryEnum.System);
            Assert.True(repository.AddClasses(library));

            // Both names below the prefix pu are returned, and Order makes the check independent
            // of result order.
            Assert.Equal(new[] { "Pump", "PumpStation" }, Search(repository, StringComparisonAlgorithmEnum.StringMatching, "pu", 2).Order());
        }

        [Fact]
        public void AFuzzySearchFindsNamesWithinTheCostBelowAnExactPrefix()
        {
            // pu is two insertions short of Pump, so Levensthein within cost 2 finds it.
            Assert.Equal(new[] { "Pump" }, Search(PlantRepository(), StringComparisonAlgorithmEnum.Levensthein, "pu", 2));
        }

        [Fact]
        public void ARepositoryIsTheSameAfterSavingAndLoading()
        {
            var repository = PlantRepository();

            var loaded = ClassRepository.LoadFromStream(repository.SaveToStream(), ClassRepositoryEnum.System);

            // Ordering both sides by ID makes the comparison independent of item order.
            Assert.Equal(repository.Items.OrderBy(i => i.ID), loaded.Items.OrderBy(i => i.ID));
            Assert.Equal("Sensor", loaded.RepositoryItemsFromID("id-sensor").Single().ClassName);
            Assert.False(new ClassRepository(ClassRepositoryEnum.Role).AddClasses(LibraryShare.Plant().SystemUnitClassLib.First()));
        }
    }
}
