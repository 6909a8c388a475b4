/*
 * Tests the C# upgrade scripts produced from a comparison. Diff2CSharp turns a comparison into
 * script text. Upgrade compiles that text in memory with CodeDOM, together with the sample model's
 * source, creates the model and executes it. Comparing the same XML against the upgraded model
 * shows which differences the script removed and which remain.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Blueprint41;
using Blueprint41.Modeller.Compare;
using Blueprint41.Modeller.Compare.Templates;
using Microsoft.CSharp;
using Xunit;

namespace Tests
{
    public class ScriptTests
    {
        static string Script(ModelComparison result)
        {
            // Namespace and class name match the sample model's source, so the script compiles as
            // part of that partial class; the version is fixed at 1.2.4.
            return new Diff2CSharp { ModelComparison = result, DatastoreModelNamespace = "Sample", DatastoreModelClassName = "SampleModel", ScriptVersionMajor = 1, ScriptVersionMinor = 2, ScriptVersionPatch = 4 }.TransformText();
        }

        /// <summary>
        /// Builds the sample model with the script added and runs all its upgrade scripts.
        /// </summary>
        static DatastoreModel Upgrade(string script)
        {
            CompilerParameters parameters = new CompilerParameters { GenerateInMemory = true };
            parameters.ReferencedAssemblies.Add("System.dll");
            parameters.ReferencedAssemblies.Add(typeof(DatastoreModel).Assembly.Location);
            // Both sources go into one assembly, and only System and the Blueprint41 assembly are
            // referenced.
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, File.ReadAllText(Path.Combine(Fixture.Root, "stubs", "SampleModel", "SampleModel.cs")), script);
            // Warnings are allowed; any error fails the test and shows its text.
            Assert.Empty(built.Errors.Cast<CompilerError>().Where(x => !x.IsWarning).Select(x => x.ToString()));

            // The type comes from the freshly compiled assembly, not from the prebuilt sample dll,
            // so the script's changes take part.
            DatastoreModel model = (DatastoreModel)Activator.CreateInstance(built.CompiledAssembly.GetType("Sample.SampleModel"));
            model.Execute();
            return model;
        }

        [Fact]
        public void ScriptForEveryChangeBuildsAndBringsTheCodeModelToTheXmlModel()
        {
            string path = Fixture.XmlCopy();
            ModelComparison result = Fixture.Compare(path);
            StaticDataEntityComparison color = result.ChangedStaticData.Single();
            // Pairs Color's one removed record with its one added record before the script is
            // generated.
            color.MapStaticData(color.RemovedStaticData.Single().Previous, color.AddedStaticData.Single().ChangedTo);
            string script = Script(result);

            Assert.Contains("namespace Sample", script);
            Assert.Contains("public partial class SampleModel", script);
            Assert.Contains("[Version(1, 2, 4)]", script);

            ModelComparison after = Fixture.Compare(path, Upgrade(script));
            // Empty lists in all three areas mean the upgraded code model now matches the XML.
            Assert.Empty(after.AddedEntities.Concat(after.ChangedEntities).Concat(after.RemovedEntities));
            Assert.Empty(after.AddedRelationships.Concat(after.ChangedRelationships).Concat(after.RemovedRelationships));
            Assert.Empty(after.AddedStaticData.Concat(after.ChangedStaticData).Concat(after.RemovedStaticData));
        }

        [Fact]
        public void ScriptLeavesOutItemsThatAreNotMarked()
        {
            string path = Fixture.XmlCopy();
            ModelComparison result = Fixture.Compare(path);
            // Four differences are unmarked, one from each kind: removed entity, changed property,
            // changed static record and added relation.
            result.RemovedEntities.Single().ShouldSynchronize = false;
            result.ChangedEntities.Single(x => x.Previous.Name == "Person").ChangedProperties.Single().ShouldSynchronize = false;
            result.ChangedStaticData.Single().ChangedStaticData.Single().ShouldSynchronize = false;
            result.AddedRelationships.Single().ShouldSynchronize = false;

            string script = Script(result);
            Assert.DoesNotContain("Invoice", script);
            Assert.DoesNotContain("SetType", script);
            Assert.DoesNotContain("Lime", script);
            Assert.DoesNotContain("PERSON_ASSIGNED_TO", script);
            // Person's other change, the Email removal, is still marked, so it must stay in the
            // script.
            Assert.Contains("RemoveProperty(\"Email\")", script);

            ModelComparison after = Fixture.Compare(path, Upgrade(script));
            // Each unmarked difference is still there after the upgrade, and nothing else is.
            Assert.Equal(new[] { "Invoice" }, after.RemovedEntities.Select(x => x.Previous.Name));
            Assert.Equal(new[] { "Age" }, after.ChangedEntities.Single().ChangedProperties.Select(x => x.Previous.Name));
            Assert.Equal(new[] { "PERSON_ASSIGNED_TO" }, after.AddedRelationships.Select(x => x.ChangedTo.name));
        }
    }
}
