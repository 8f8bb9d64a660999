/*
 * Extension helpers for Mono.Cecil that build generic method and field references and walk type
 * hierarchies. The hierarchy walks resolve each BaseType in turn and recurse, so every base type's
 * assembly must be resolvable. The reference builders make new MethodReference or FieldReference
 * objects on a chosen declaring type, and the module overload imports them for emission into that
 * module. HasInterface is built on EnumerateAllInterfaces, and the class keeps no state.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenrefenEngine.Weaver
{
    public static class CecilExtensions
    {
        /// <summary>
        /// Wraps the method in a GenericInstanceMethod with args in the given order; no args
        /// returns the input unchanged, and a count mismatch throws, e.g. one generic parameter but
        /// two type arguments.
        /// </summary>
        public static MethodReference MakeGeneric(this MethodReference method, params TypeReference[] args)
        {
            if (args.Length == 0) return method;
            if (method.GenericParameters.Count != args.Length)
                throw new ArgumentException("Invalid number of generic type arguments supplied");

            var ga = new GenericInstanceMethod(method);
            foreach (var ta in args) ga.GenericArguments.Add(ta);
            return ga;
        }

        /// <summary>
        /// Swaps only a bare generic-parameter type; generic instances, arrays and other types come
        /// back as they are.
        /// </summary>
        private static TypeReference ReplaceGenericParameter(TypeReference type, GenericParameter generic)
        {
            if (type.IsGenericParameter)
                return generic;
            return type;
        }

        /// <summary>
        /// Builds a copy whose declaring type is genericType, e.g. a closed instance such as
        /// List&lt;int&gt;, so a call binds to that instantiation; parameter names and attributes
        /// are not carried over, only their types.
        /// </summary>
        public static MethodReference MakeHostInstanceGeneric(this MethodReference self, TypeReference genericType)
        {
            var reference = new MethodReference(self.Name, self.ReturnType, genericType)
            {
                HasThis = self.HasThis,
                ExplicitThis = self.ExplicitThis,
                CallingConvention = self.CallingConvention
            };

            foreach (var parameter in self.Parameters)
            {
                reference.Parameters.Add(new ParameterDefinition(parameter.ParameterType));
            }

            foreach (var generic_parameter in self.GenericParameters)
            {
                // Generic parameters are recreated with the new reference as owner rather than
                // shared with self.
                reference.GenericParameters.Add(new GenericParameter(generic_parameter.Name, reference));
            }

            return reference;
        }

        /// <summary>
        /// Checks the type itself only when includeSelf is set, then the direct base, then recurses
        /// on the resolved base. partialMatch is a prefix test, so "Ns.Base`1" matches a base named
        /// "Ns.Base`1&lt;System.Int32&gt;".
        /// </summary>
        public static bool InheritsFrom(this TypeDefinition type, string baseTypeName, bool includeSelf = false, bool partialMatch = false)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            try
            {
                if (includeSelf)
                {
                    if(partialMatch)
                    {
                        if (type.FullName.StartsWith(baseTypeName))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (type.FullName == baseTypeName)
                        {
                            return true;
                        }
                    }
                }
                
                // A type with no base, such as System.Object, ends the walk with false.
                if (type.BaseType == null)
                {
                    return false;
                }

                if (partialMatch)
                {
                    if (type.BaseType.FullName.StartsWith(baseTypeName))
                    {
                        return true;
                    }
                }
                else
                { 
                    if (type.BaseType.FullName == baseTypeName)
                    {
                        return true;
                    }
                }

                // includeSelf is false because this base was just checked; a null from Resolve
                // makes the recursive call throw ArgumentNullException.
                return type.BaseType.Resolve().InheritsFrom(baseTypeName, false, partialMatch);
            }
            catch (Exception ex)
            {
                // Each recursion level catches, logs and rethrows, so one deep failure prints once
                // per level it passes through.
                Console.WriteLine($"Exception processing type: {type}:\n{ex}");
                throw;
            }
        }

        public static bool HasInterface(this TypeDefinition type, string interfaceTypeName)
        {
            // Exact full-name match, so a generic interface must be named with its arguments.
            return type.EnumerateAllInterfaces().Any(i => i.FullName == interfaceTypeName);
        }

        /// <summary>
        /// Yields derived fields first and includes the fields of the type named baseTypeName; that
        /// name must occur in the chain, since past System.Object BaseType is null.
        /// </summary>
        public static IEnumerable<FieldDefinition> EnumerateFieldsUpToBase(this TypeDefinition type, string baseTypeName)
        {
            foreach (var field in type.Fields)
                yield return field;

            if (type.FullName != baseTypeName) 
                foreach (var field in type.BaseType.Resolve().EnumerateFieldsUpToBase(baseTypeName))
                    yield return field;
        }

        public static IEnumerable<TypeReference> EnumerateAllInterfaces(this TypeDefinition type)
        {
            foreach(var interf in type.Interfaces)
                yield return interf.InterfaceType;

            // An interface listed by both a type and its base is yielded twice.
            if (type.BaseType != null)
                foreach (var baseInterf in type.BaseType.Resolve().EnumerateAllInterfaces())
                    yield return baseInterf;
        }

        public static IEnumerable<MethodDefinition> EnumerateAllMethods(this TypeDefinition type)
        {
            foreach(var method in type.Methods)
                yield return method;

            // An overridden method appears once for each type declaring it.
            if (type.BaseType != null)
                foreach(var base_method in type.BaseType.Resolve().EnumerateAllMethods())
                    yield return base_method;
        }

        /// <summary>
        /// For a generic declaring type, targets the open instance Foo&lt;T&gt;, built from its own
        /// generic parameters, unless onType is given.
        /// </summary>
        public static FieldReference GetGenericFieldReference(this FieldDefinition field, TypeReference onType = null)
        {
            if (!field.DeclaringType.HasGenericParameters)
                return field;

            var genericParent = new GenericInstanceType(field.DeclaringType);
            foreach (var genericType in field.DeclaringType.GenericParameters)
                genericParent.GenericArguments.Add(genericType);

            return new FieldReference(field.Name, field.FieldType, onType ?? genericParent);
        }

        /// <summary>
        /// Rebuilds a generic field type against onType: for field List&lt;T&gt; on Box&lt;T&gt;
        /// with onType Box&lt;int&gt;, each argument naming T becomes int, giving List&lt;int&gt;.
        /// </summary>
        public static FieldReference GetGenericFieldReference(this FieldDefinition field, TypeReference onType, ModuleDefinition module)
        {
            var fieldGenericInstance = field.FieldType as GenericInstanceType;
            if(fieldGenericInstance == null)
                return module.ImportReference(field, onType);

            var genericInstance = onType as GenericInstanceType;
            var fieldTypeDefinition = module.ImportReference(field.FieldType, onType).Resolve();

            var genericArgumentsForField = new TypeReference[fieldGenericInstance.GenericArguments.Count];
            for(int i=0;i<genericArgumentsForField.Length;i++)
            {
                var genericArg = fieldGenericInstance.GenericArguments[i];
                // Substitution applies only when onType is a generic instance; otherwise arguments
                // stay as declared.
                if(genericInstance != null)
                    for(var j=0; j < field.DeclaringType.GenericParameters.Count; j++)
                    {
                        if(genericArg.FullName == field.DeclaringType.GenericParameters[j].FullName)
                        {
                            genericArg = genericInstance.GenericArguments[j];
                        }
                    }
                genericArgumentsForField[i] = genericArg;
            }

            TypeReference fieldType = module.ImportReference(fieldTypeDefinition.MakeGenericInstanceType(genericArgumentsForField), onType);

            return module.ImportReference(new FieldReference(field.Name, fieldType, onType), onType);
        }
    }
}
