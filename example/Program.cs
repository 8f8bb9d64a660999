/*
 * Prints the branding settings and embedded image sizes that UniverseProperties exposes. Then,
 * given an assembly path, a type's full name and a base type's full name, it loads the assembly
 * with Mono.Cecil and reports what the weaver's type extensions find: whether the type inherits
 * from that base, its interfaces, its fields up to the base, and how many methods it has together
 * with its bases'.
 */
using System;
using System.IO;
using System.Linq;
using FenrefenEngine.Universes;
using FenrefenEngine.Weaver;
using Mono.Cecil;

Console.WriteLine($"Universe: {UniverseProperties.UniverseName} by {UniverseProperties.VendorName} (app {UniverseProperties.AppName})");
Console.WriteLine($"Default universe: {UniverseProperties.IsDefaultUniverse}");
Console.WriteLine($"Splash relative size: {UniverseProperties.SplashRelativeSize?.ToString() ?? "default"}");
Console.WriteLine($"Splash loading offset: '{UniverseProperties.SplashLoadingOffset}'");
Console.WriteLine($"Splash: {Length(UniverseProperties.GetSplash())} bytes, icon: {Length(UniverseProperties.GetIcon())} bytes");

// The branding lines above print whatever the arguments are, and a wrong argument count still
// exits with 0 after the usage line.
if (args.Length != 3)
{
    Console.WriteLine("Usage: dotnet run --project example -- <assembly.dll> <type full name> <base type full name>");
    return 0;
}

// The using declaration keeps the module open until the top-level code returns, so every query
// below reads from a live module.
using var module = ModuleDefinition.ReadModule(args[0]);
var type = module.GetType(args[1]);
if (type == null)
{
    Console.WriteLine($"{args[0]} holds no type {args[1]}");
    return 1;
}

var inherits = type.InheritsFrom(args[2]);
Console.WriteLine($"{type.FullName} inherits from {args[2]}: {inherits}");
Console.WriteLine($"Interfaces: {string.Join(", ", type.EnumerateAllInterfaces().Select(i => i.FullName))}");
// Fields are listed only when the base is in the chain, since otherwise there is no base to stop
// at.
if (inherits)
    Console.WriteLine($"Fields up to {args[2]}: {string.Join(", ", type.EnumerateFieldsUpToBase(args[2]).Select(f => f.FullName))}");
Console.WriteLine($"Methods with its bases': {type.EnumerateAllMethods().Count()}");
return 0;

// A null stream prints as "none"; GetIcon gives null for a variant with no image.
static string Length(Stream stream) => stream == null ? "none" : stream.Length.ToString();
