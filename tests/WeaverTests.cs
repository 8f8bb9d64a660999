/*
 * Tests the Cecil helpers from FenrefenEngine.Weaver against small fixtures in this same assembly.
 * Foo<T> has a generic method, Bar closes it as Foo<int> and adds IMarker, and Baz derives from
 * Bar. WeaverTests reads its own compiled assembly back with Mono.Cecil and keeps the fixture
 * definitions in static fields that every test shares. Each helper's result is then checked by its
 * Cecil full name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenrefenEngine.Weaver;
using Mono.Cecil;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The fixture members matter only as names and shapes that the assertions spell out, so
    /// renaming or adding members changes the expected strings.
    /// </summary>
    public class Foo<T>
    {
        public List<T> Items;
        public int Count;
        public void Put<U>(T key, U value) { }
    }

    public interface IMarker { }

    /// <summary>
    /// Because Bar closes Foo with int, Bar.BaseType is the instance Foo`1&lt;System.Int32&gt;,
    /// which later tests use as the host type.
    /// </summary>
    public class Bar : Foo<int>, IMarker
    {
        public string Name;
    }

    public class Baz : Bar
    {
        public long Id;
    }

    public class WeaverTests
    {
        private static readonly ModuleDefinition Module = ModuleDefinition.ReadModule(typeof(Foo<>).Assembly.Location);
        /// <summary>
        /// Cecil names a generic type with a backtick and its arity, hence Tests.Foo`1.
        /// </summary>
        private static readonly TypeDefinition Foo = Module.GetType("Tests.Foo`1");
        private static readonly TypeDefinition Bar = Module.GetType("Tests.Bar");
        private static readonly TypeDefinition Baz = Module.GetType("Tests.Baz");
        private static readonly MethodDefinition Put = Foo.Methods.Single(m => m.Name == "Put");

        private static IEnumerable<string> Names(IEnumerable<MemberReference> members) => members.Select(m => m.FullName);

        [Fact]
        public void MakeGenericInstantiatesChecksCountAndKeepsMethodWithoutArguments()
        {
            // Put has the single generic parameter U, so it takes exactly one argument. Two
            // arguments throw, and no arguments hand back Put itself.
            var instance = Put.MakeGeneric(Module.TypeSystem.String);

            Assert.Equal("System.Void Tests.Foo`1::Put<System.String>(T,U)", instance.FullName);
            Assert.Same(Put, Put.MakeGeneric());
            Assert.Throws<ArgumentException>(() => Put.MakeGeneric(Module.TypeSystem.String, Module.TypeSystem.Int32));
        }

        [Fact]
        public void MakeHostInstanceGenericMovesMethodOntoGenericInstance()
        {
            // The declaring type becomes Foo<int>, yet T and U stay unresolved in the signature. U
            // is re-created as a parameter owned by the new reference.
            var hosted = Put.MakeHostInstanceGeneric(Bar.BaseType);

            Assert.Equal("System.Void Tests.Foo`1<System.Int32>::Put(T,U)", hosted.FullName);
            Assert.True(hosted.HasThis);
            Assert.Equal(MethodCallingConvention.Generic, hosted.CallingConvention);
            var generic = Assert.Single(hosted.GenericParameters);
            Assert.Equal("U", generic.Name);
            Assert.Same(hosted, generic.Owner);
        }

        [Fact]
        public void InheritsFromWalksTheChainWithSelfAndPartialMatch()
        {
            // Names are compared in full, so the open name Tests.Foo matches only with
            // partialMatch, and Baz matches itself only with includeSelf.
            Assert.True(Baz.InheritsFrom("Tests.Foo`1<System.Int32>"));
            Assert.False(Baz.InheritsFrom("Tests.Foo"));
            Assert.True(Baz.InheritsFrom("Tests.Foo", partialMatch: true));
            Assert.False(Baz.InheritsFrom("Tests.Baz"));
            Assert.True(Baz.InheritsFrom("Tests.Baz", includeSelf: true));
            Assert.False(Baz.InheritsFrom("System.String"));
        }

        [Fact]
        public void InterfacesIncludeThoseOfBaseTypes()
        {
            // IMarker is declared on Bar, not Baz, so it is found only because base types'
            // interfaces are gathered too.
            Assert.Equal(new[] { "Tests.IMarker" }, Baz.EnumerateAllInterfaces().Select(i => i.FullName));
            Assert.True(Baz.HasInterface("Tests.IMarker"));
            Assert.False(Baz.HasInterface("System.IDisposable"));
        }

        [Fact]
        public void EnumerateFieldsUpToBaseStopsAtAndIncludesTheBase()
        {
            // Baz's own field comes first, then Bar's. Foo's Items and Count lie beyond the
            // stopping base and are absent.
            Assert.Equal(new[] { "System.Int64 Tests.Baz::Id", "System.String Tests.Bar::Name" }, Names(Baz.EnumerateFieldsUpToBase("Tests.Bar")));
        }

        [Fact]
        public void EnumerateAllMethodsIncludesBaseMethods()
        {
            var methods = Names(Baz.EnumerateAllMethods()).ToList();

            // The walk starts at the type and goes outward, so Baz's constructor comes before
            // Bar's. ToString shows that it reaches System.Object.
            Assert.Equal(new[] { "System.Void Tests.Baz::.ctor()", "System.Void Tests.Bar::.ctor()" }, methods.Take(2));
            Assert.Contains("System.Void Tests.Foo`1::Put(T,U)", methods);
            Assert.Contains("System.String System.Object::ToString()", methods);
        }

        [Fact]
        public void GetGenericFieldReferenceAddressesOpenInstanceOrOnType()
        {
            var items = Foo.Fields.Single(f => f.Name == "Items");
            var name = Bar.Fields.Single();

            // With no host, the field sits on the open instance Foo`1<T>. With Bar.BaseType as
            // host it sits on Foo<int>, but its type stays List<T>. Bar's non-generic Name comes
            // back as the same object.
            Assert.Equal("System.Collections.Generic.List`1<T> Tests.Foo`1<T>::Items", items.GetGenericFieldReference().FullName);
            Assert.Equal("System.Collections.Generic.List`1<T> Tests.Foo`1<System.Int32>::Items", items.GetGenericFieldReference(Bar.BaseType).FullName);
            Assert.Same(name, name.GetGenericFieldReference());
        }

        [Fact]
        public void GetGenericFieldReferenceSubstitutesArgumentsAndImportsIntoModule()
        {
            var target = ModuleDefinition.CreateModule("Target", ModuleKind.Dll);
            // The host is imported into a fresh module so that the references built below can
            // belong to it.
            var onType = target.ImportReference(Bar.BaseType);

            var items = Foo.Fields.Single(f => f.Name == "Items").GetGenericFieldReference(onType, target);
            var count = Foo.Fields.Single(f => f.Name == "Count").GetGenericFieldReference(onType, target);

            // Once a target module is given, T is substituted in the field type as well, turning
            // List<T> into List<int>, and both references are owned by the target module.
            Assert.Equal("System.Collections.Generic.List`1<System.Int32> Tests.Foo`1<System.Int32>::Items", items.FullName);
            Assert.Same(target, items.Module);
            Assert.Equal("System.Int32", count.FieldType.FullName);
            Assert.Same(target, count.Module);
        }
    }
}
