// Stand-in for the Revit API's element filters built from rules (ElementParameterFilter with
// string, number and id rules over a parameter), ElementMulticlassFilter and LogicalAndFilter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Gives a rule the element's parameter of the id (a built-in parameter's id).</summary>
    public class ParameterValueProvider
    {
        private readonly ElementId parameter;
        public ParameterValueProvider(ElementId parameter) { this.parameter = parameter; }

        internal Parameter Of(Element e)
        {
            Parameter own = e.get_Parameter((BuiltInParameter)parameter.IntegerValue);
            // When an element type has no SYMBOL_NAME_PARAM of its own, this stub builds a new
            // parameter from the type's Name on each call, while a Revit element type carries that
            // built-in parameter and a rule reads it directly.
            return own == null && parameter.IntegerValue == (int)BuiltInParameter.SYMBOL_NAME_PARAM && e is ElementType ? NameOf(e) : own;
        }

        // A type's name is its SYMBOL_NAME_PARAM.
        private static Parameter NameOf(Element e)
        {
            Parameter p = new Parameter(null, "Type Name", StorageType.String, false);
            p.Set(e.Name);
            return p;
        }
    }

    public abstract class FilterStringRuleEvaluator
    {
        internal abstract bool Evaluate(string value, string rule, bool caseSensitive);
    }

    public class FilterStringEquals : FilterStringRuleEvaluator
    {
        internal override bool Evaluate(string value, string rule, bool caseSensitive)
        {
            return string.Equals(value, rule, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
    }

    public abstract class FilterNumericRuleEvaluator
    {
        internal abstract bool Evaluate(int compared);
    }

    public class FilterNumericEquals : FilterNumericRuleEvaluator
    {
        internal override bool Evaluate(int compared) { return compared == 0; }
    }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element e);
    }

    public class FilterStringRule : FilterRule
    {
        private readonly ParameterValueProvider provider;
        private readonly FilterStringRuleEvaluator evaluator;
        private readonly string value;
        private readonly bool caseSensitive;

        public FilterStringRule(ParameterValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive)
        {
            provider = valueProvider;
            this.evaluator = evaluator;
            value = ruleString;
            this.caseSensitive = caseSensitive;
        }

        internal override bool Passes(Element e)
        {
            Parameter p = provider.Of(e);
            return p != null && p.StorageType == StorageType.String && evaluator.Evaluate(p.AsString(), value, caseSensitive);
        }
    }

    public class FilterElementIdRule : FilterRule
    {
        private readonly ParameterValueProvider provider;
        private readonly FilterNumericRuleEvaluator evaluator;
        private readonly ElementId value;

        public FilterElementIdRule(ParameterValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue)
        {
            provider = valueProvider;
            this.evaluator = evaluator;
            value = ruleValue;
        }

        internal override bool Passes(Element e)
        {
            Parameter p = provider.Of(e);
            return p != null && p.StorageType == StorageType.ElementId && evaluator.Evaluate(p.AsElementId().CompareTo(value));
        }
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly FilterRule rule;
        public ElementParameterFilter(FilterRule rule) { this.rule = rule; }
        public override bool PassesFilter(Element e) { return rule.Passes(e); }
    }

    public class ElementMulticlassFilter : ElementFilter
    {
        private readonly List<Type> types;
        public ElementMulticlassFilter(IList<Type> typeList) { types = typeList.ToList(); }
        public override bool PassesFilter(Element e) { return types.Any(t => t.IsInstanceOfType(e)); }
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly ElementFilter a, b;
        public LogicalAndFilter(ElementFilter filter1, ElementFilter filter2) { a = filter1; b = filter2; }
        public override bool PassesFilter(Element e) { return a.PassesFilter(e) && b.PassesFilter(e); }
    }
}
