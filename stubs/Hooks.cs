// Stand-in for MonoMod's generated hooks (On.*, IL.*) and MonoMod.Cil. An On event wraps the
// method in each hook added. An IL event edits the method's body as Cecil reads it, and the game
// runs the edited body, built as a DynamicMethod, from then on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Cecil;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using RoR2;
using UnityEngine;
using PainterFire = EntityStates.Engi.EngiMissilePainter.Fire;
using Gauss = EntityStates.EngiTurret.EngiTurretWeapon.FireGauss;
using Beam = EntityStates.EngiTurret.EngiTurretWeapon.FireBeam;
using OpCode = System.Reflection.Emit.OpCode;
using OpCodes = System.Reflection.Emit.OpCodes;

namespace On.RoR2
{
    public static class MissileUtils
    {
        public delegate void orig_FireMissile(Vector3 position, CharacterBody attackerBody, ProcChainMask procChainMask, GameObject victim, float missileDamage, bool isCrit, GameObject projectilePrefab, DamageColorIndex damageColorIndex, Vector3 initialDirection, float force, bool addMissileProc);

        internal static orig_FireMissile run = (a, b, c, d, e, f, g, h, i, j, k) => (global::RoR2.MissileUtils.edited ?? global::RoR2.MissileUtils.FireMissileBody)(a, b, c, d, e, f, g, h, i, j, k);

        public static event Action<orig_FireMissile, Vector3, CharacterBody, ProcChainMask, GameObject, float, bool, GameObject, DamageColorIndex, Vector3, float, bool> FireMissile_Vector3_CharacterBody_ProcChainMask_GameObject_float_bool_GameObject_DamageColorIndex_Vector3_float_bool
        {
            add { var inner = run; run = (a, b, c, d, e, f, g, h, i, j, k) => value(inner, a, b, c, d, e, f, g, h, i, j, k); }
            // Removing a hook throws here, while MonoMod's generated events undo the hook when it
            // is removed.
            remove => throw new NotSupportedException();
        }
    }
}

namespace On.EntityStates.Engi.EngiMissilePainter
{
    public static class Fire
    {
        internal static Action<PainterFire, HurtBox, Vector3> run = (self, target, position) => self.OrigFireMissile(target, position);

        public static event Action<Action<PainterFire, HurtBox, Vector3>, PainterFire, HurtBox, Vector3> FireMissile
        {
            add { var inner = run; run = (self, target, position) => value(inner, self, target, position); }
            remove => throw new NotSupportedException();
        }
    }
}

namespace On.EntityStates.EngiTurret.EngiTurretWeapon
{
    public static class FireGauss
    {
        internal static Action<Gauss> run = self => self.OrigFixedUpdate();

        public static event Action<Action<Gauss>, Gauss> FixedUpdate
        {
            add { var inner = run; run = self => value(inner, self); }
            remove => throw new NotSupportedException();
        }
    }

    public static class FireBeam
    {
        internal static Action<Beam> run = self => self.OrigFixedUpdate();

        public static event Action<Action<Beam>, Beam> FixedUpdate
        {
            add { var inner = run; run = self => value(inner, self); }
            remove => throw new NotSupportedException();
        }
    }
}

namespace IL.RoR2
{
    public static class MissileUtils
    {
        private static readonly Dictionary<short, OpCode> opCodes = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        public static event ILContext.Manipulator FireMissile_Vector3_CharacterBody_ProcChainMask_GameObject_float_bool_GameObject_DamageColorIndex_Vector3_float_bool
        {
            // Each add edits the unedited body again and replaces the earlier result, so only the
            // last manipulator takes effect here. MonoMod applies every added manipulator in turn.
            add => global::RoR2.MissileUtils.edited = Apply<On.RoR2.MissileUtils.orig_FireMissile>(global::RoR2.MissileUtils.FireMissileBody, value);
            remove => global::RoR2.MissileUtils.edited = null;
        }

        private static T Apply<T>(T original, ILContext.Manipulator manipulator) where T : Delegate
        {
            MethodInfo method = original.Method;
            Module module = method.Module;
            var definition = (MethodDefinition)ModuleDefinition.ReadModule(module.FullyQualifiedName).LookupToken(method.MetadataToken);
            manipulator(new ILContext(definition));

            // The copy keeps the locals and instructions but no exception handlers, while MonoMod
            // regenerates the whole method body, handlers included.
            var dynamic = new DynamicMethod(method.Name, method.ReturnType, method.GetParameters().Select(p => p.ParameterType).ToArray(), module, true);
            ILGenerator il = dynamic.GetILGenerator();
            LocalBuilder[] locals = method.GetMethodBody().LocalVariables.Select(v => il.DeclareLocal(v.LocalType)).ToArray();
            var labels = definition.Body.Instructions.ToDictionary(i => i, i => il.DefineLabel());
            foreach (Instruction instruction in definition.Body.Instructions)
            {
                il.MarkLabel(labels[instruction]);
                OpCode op = opCodes[instruction.OpCode.Value];
                switch (instruction.Operand)
                {
                    case null: il.Emit(op); break;
                    case Instruction target: il.Emit(op, labels[target]); break;
                    case VariableDefinition variable: il.Emit(op, locals[variable.Index]); break;
                    case ParameterDefinition parameter: il.Emit(op, (byte)parameter.Index); break;
                    case float value: il.Emit(op, value); break;
                    case string value: il.Emit(op, value); break;
                    case MethodReference reference: il.Emit(op, (MethodInfo)module.ResolveMethod(reference.MetadataToken.ToInt32())); break;
                    case FieldReference reference: il.Emit(op, module.ResolveField(reference.MetadataToken.ToInt32())); break;
                    case TypeReference reference: il.Emit(op, module.ResolveType(reference.MetadataToken.ToInt32())); break;
                    default: throw new NotSupportedException(instruction.ToString());
                }
            }
            return (T)dynamic.CreateDelegate(typeof(T));
        }
    }
}

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);
        public MethodDefinition Method { get; }
        public Mono.Collections.Generic.Collection<Instruction> Instrs => Method.Body.Instructions;
        public ILContext(MethodDefinition method) => Method = method;
    }

    public class ILCursor
    {
        public ILContext Context { get; }
        public int Index { get; set; }
        public Instruction Next => Index < Context.Instrs.Count ? Context.Instrs[Index] : null;
        public ILCursor(ILContext context) => Context = context;

        // Moves to the first place at or after the cursor where the instructions match in turn.
        public ILCursor GotoNext(params Func<Instruction, bool>[] predicates)
        {
            for (int i = Index; i + predicates.Length <= Context.Instrs.Count; i++)
            {
                if (predicates.Select((match, j) => match(Context.Instrs[i + j])).All(matched => matched))
                {
                    Index = i;
                    return this;
                }
            }
            throw new KeyNotFoundException($"No match for the pattern in {Context.Method.FullName}");
        }
    }

    public static class ILPatternMatchingExt
    {
        private static bool Is(Instruction instr, params Code[] codes) => codes.Contains(instr.OpCode.Code);

        // ldloc.0 to ldloc.3 and ldarg.0 to ldarg.3 carry the index in the opcode.
        private static int Index(Instruction instr, Code first) => instr.Operand switch
        {
            VariableDefinition variable => variable.Index,
            ParameterDefinition parameter => parameter.Index,
            _ => instr.OpCode.Code - first,
        };

        public static bool MatchLdloca(this Instruction instr, int index) => Is(instr, Code.Ldloca, Code.Ldloca_S) && Index(instr, 0) == index;
        public static bool MatchLdloc(this Instruction instr, int index) => Is(instr, Code.Ldloc, Code.Ldloc_S, Code.Ldloc_0, Code.Ldloc_1, Code.Ldloc_2, Code.Ldloc_3) && Index(instr, Code.Ldloc_0) == index;
        public static bool MatchLdcR4(this Instruction instr, float value) => Is(instr, Code.Ldc_R4) && (float)instr.Operand == value;

        public static bool MatchLdarg(this Instruction instr, out int value)
        {
            value = Index(instr, Code.Ldarg_0);
            return Is(instr, Code.Ldarg, Code.Ldarg_S, Code.Ldarg_0, Code.Ldarg_1, Code.Ldarg_2, Code.Ldarg_3);
        }

        public static bool MatchCallOrCallvirt(this Instruction instr, out MethodReference value)
        {
            value = instr.Operand as MethodReference;
            return Is(instr, Code.Call, Code.Callvirt);
        }

        public static bool MatchStfld(this Instruction instr, out FieldReference value)
        {
            value = instr.Operand as FieldReference;
            return Is(instr, Code.Stfld);
        }
    }
}
