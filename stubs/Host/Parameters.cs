// Stand-in for the CAD host (not rebuilt): a component definition's parameters (model and user
// parameters). Value is in the host's internal units (cm, rad, kg); Expression is what was typed
// ("25 mm", "d0 * 2"). An expression that does not evaluate throws a COMException. A parameter
// exposed as a property shows in the user-defined property set, formatted as its
// CustomPropertyFormat says. Stored as "[parameter <name>]" sections (expression, units, user,
// exposed, format keys).
using System.Globalization;
using Inventor;

namespace Host
{
    public partial class Parameters : HostCollection<Parameter>, Inventor.Parameters
    {
        internal Parameters(Document document)
        {
            Document = document;
            HostUserParameters = new UserParameters(this);
        }

        public Document Document { get; }

        protected override string NameOf(Parameter item) => item.Name;

        public Inventor.Parameter this[object Index] => ItemAt(Index);

        public Inventor.UserParameters UserParameters => HostUserParameters;

        public UserParameters HostUserParameters { get; }

        public Parameter Find(string name) => m_items.FirstOrDefault(p => p.Name == name);

        internal Parameter Add(string name, string expression, string units, bool user)
        {
            if (string.IsNullOrWhiteSpace(name) || Find(name) != null || UnitsEvaluator.IsUnit(name))
            {
                throw HostErrors.InvalidArgument("The parameter name '" + name + "' is taken or not valid.");
            }

            Parameter parameter = new Parameter(this, name, units, user);
            parameter.SetExpression(expression, raiseChange: false);
            m_items.Add(parameter);
            return parameter;
        }

        internal void Remove(Parameter parameter)
        {
            if (m_items.Any(p => p != parameter && UnitsEvaluator.References(p.Expression, parameter.Name)))
            {
                throw HostErrors.Fail("The parameter '" + parameter.Name + "' is used by another one.");
            }

            Document.Change(() =>
            {
                parameter.ExposedAsProperty = false;
                m_items.Remove(parameter);
            });
        }

        internal void Load(HostFile file)
        {
            foreach (HostFileSection section in file.All("parameter"))
            {
                Parameter parameter = new Parameter(this, section.Name, section.Text("units", "mm"), section.Flag("user"));
                parameter.LoadExpression(section.Text("expression", "0"));
                m_items.Add(parameter);
                parameter.LoadFormat(section);
            }

            RecomputeAll();
        }

        internal void Store(HostFile file)
        {
            foreach (Parameter parameter in m_items)
            {
                parameter.Store(file.Add("parameter", parameter.Name));
            }
        }

        internal void RecomputeAll()
        {
            foreach (Parameter parameter in m_items)
            {
                parameter.Recompute();
            }
        }
    }

    public partial class UserParameters : Inventor.UserParameters, System.Collections.IEnumerable
    {
        private readonly Parameters m_parameters;

        internal UserParameters(Parameters parameters)
        {
            m_parameters = parameters;
        }

        private List<Parameter> Items => m_parameters.Items.Where(p => p.IsUserParameter).ToList();

        public int Count => Items.Count;

        public Inventor.Parameter this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    return Items.FirstOrDefault(p => p.Name == name) ?? throw HostErrors.InvalidArgument("No user parameter named '" + name + "'.");
                }

                int position = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
                List<Parameter> items = Items;
                return position >= 1 && position <= items.Count ? items[position - 1] : throw HostErrors.InvalidArgument("Index out of range.");
            }
        }

        public System.Collections.IEnumerator GetEnumerator() => Items.GetEnumerator();

        public Inventor.Parameter AddByValue(string Name, object Value, object UnitsSpecifier)
        {
            string units = UnitsOf(UnitsSpecifier);
            string expression = UnitsEvaluator.Expression(Convert.ToDouble(Value, CultureInfo.InvariantCulture), units);
            return AddByExpression(Name, expression, units);
        }

        public Inventor.Parameter AddByExpression(string Name, string Expression, object UnitsSpecifier)
        {
            Parameter parameter = null;
            m_parameters.Document.Change(() => parameter = m_parameters.Add(Name, Expression, UnitsOf(UnitsSpecifier), user: true));
            return parameter;
        }

        private static string UnitsOf(object specifier)
        {
            if (HostErrors.IsMissing(specifier))
            {
                return "mm";
            }

            string units = specifier.ToString();
            return UnitsEvaluator.IsUnit(units) ? units : throw HostErrors.InvalidArgument("Unknown units '" + units + "'.");
        }
    }

    public partial class Parameter : Inventor.Parameter
    {
        private readonly Parameters m_parent;
        private string m_name;
        private string m_expression = "0";
        private double m_value;
        private bool m_exposed;

        internal Parameter(Parameters parent, string name, string units, bool user)
        {
            m_parent = parent;
            m_name = name;
            UnitsText = UnitsEvaluator.IsUnit(units) ? units : "mm";
            IsUserParameter = user;
            HostFormat = new CustomPropertyFormat(this);
        }

        public bool IsUserParameter { get; }

        public string UnitsText { get; private set; }

        public string Name
        {
            get => m_name;
            set
            {
                if (string.IsNullOrWhiteSpace(value) || (value != m_name && m_parent.Find(value) != null))
                {
                    throw HostErrors.InvalidArgument("The parameter name '" + value + "' is taken or not valid.");
                }

                m_parent.Document.Change(() => m_name = value);
            }
        }

        public object Value
        {
            get => m_value;
            set
            {
                string expression = UnitsEvaluator.Expression(Convert.ToDouble(value, CultureInfo.InvariantCulture), UnitsText);
                SetExpression(expression, raiseChange: true);
            }
        }

        public double ModelValue => m_value;

        public string Expression
        {
            get => m_expression;
            set => SetExpression(value, raiseChange: true);
        }

        public object Units
        {
            get => UnitsText;
            set
            {
                string units = value?.ToString();
                if (!UnitsEvaluator.IsUnit(units))
                {
                    throw HostErrors.InvalidArgument("Unknown units '" + units + "'.");
                }

                m_parent.Document.Change(() =>
                {
                    UnitsText = units;
                    Recompute();
                });
            }
        }

        public bool ExposedAsProperty
        {
            get => m_exposed;
            set
            {
                if (m_exposed == value)
                {
                    return;
                }

                m_exposed = value;
                SyncProperty();
            }
        }

        public Inventor.CustomPropertyFormat CustomPropertyFormat => HostFormat;

        public CustomPropertyFormat HostFormat { get; }

        public void Delete() => m_parent.Remove(this);

        internal void SetExpression(string expression, bool raiseChange)
        {
            double value = Evaluate(expression);
            void Apply()
            {
                m_expression = expression.Trim();
                m_value = value;
                m_parent.Document.RequiresUpdate = true;
                m_parent.RecomputeAll();
                SyncProperty();
            }

            if (raiseChange)
            {
                m_parent.Document.Change(Apply);
            }
            else
            {
                Apply();
            }
        }

        internal void LoadExpression(string expression) => m_expression = expression;

        internal void Recompute()
        {
            try
            {
                m_value = Evaluate(m_expression);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }

            if (m_exposed)
            {
                SyncProperty();
            }
        }

        private double Evaluate(string expression)
        {
            Func<string, double?> lookup = name =>
            {
                Parameter other = m_parent.Find(name);
                if (other == null || other == this)
                {
                    return null;
                }

                return other.m_value;
            };
            return UnitsEvaluator.Evaluate(expression, UnitsText, lookup);
        }

        /// <summary>The exposed value as the user-defined property shows it.</summary>
        public string FormattedValue
        {
            get
            {
                string units = HostFormat.UnitsText ?? UnitsText;
                double shown = UnitsEvaluator.FromInternal(m_value, units);
                string text = shown.ToString("F" + (int)HostFormat.Precision, CultureInfo.InvariantCulture);
                if (!HostFormat.ShowTrailingZeros && text.Contains("."))
                {
                    text = text.TrimEnd('0').TrimEnd('.');
                }

                if (!HostFormat.ShowLeadingZeros && text.StartsWith("0.", StringComparison.Ordinal))
                {
                    text = text.Substring(1);
                }

                return HostFormat.ShowUnitsString && units != "ul" ? text + " " + units : text;
            }
        }

        internal void SyncProperty()
        {
            PropertySet set = m_parent.Document.HostPropertySets.Find(PropertySets.UserDefinedProperties);
            Property property = set.FindByName(m_name);
            if (!m_exposed)
            {
                if (property != null)
                {
                    set.Items.Remove(property);
                }

                return;
            }

            object value = HostFormat.PropertyType == CustomPropertyTypeEnum.kNumberPropertyType
                ? UnitsEvaluator.FromInternal(m_value, HostFormat.UnitsText ?? UnitsText)
                : (object)FormattedValue;
            if (property == null)
            {
                set.AddProperty(m_name, value, set.NextPropId());
            }
            else
            {
                property.SetStoredValue(value);
            }
        }

        internal void LoadFormat(HostFileSection section)
        {
            HostFormat.Load(section);
            m_exposed = section.Flag("exposed");
        }

        internal void Store(HostFileSection section)
        {
            section.Set("expression", m_expression).Set("units", UnitsText).Set("user", IsUserParameter).Set("exposed", m_exposed);
            HostFormat.Store(section);
        }
    }

    public partial class CustomPropertyFormat : Inventor.CustomPropertyFormat
    {
        private readonly Parameter m_parameter;
        private CustomPropertyTypeEnum m_type = CustomPropertyTypeEnum.kTextPropertyType;
        private CustomPropertyPrecisionEnum m_precision = CustomPropertyPrecisionEnum.kTwoDecimalPlacesPrecision;
        private bool m_showUnits = true;
        private bool m_leadingZeros = true;
        private bool m_trailingZeros;

        internal CustomPropertyFormat(Parameter parameter)
        {
            m_parameter = parameter;
        }

        public string UnitsText { get; private set; }

        public CustomPropertyTypeEnum PropertyType { get => m_type; set => Set(() => m_type = value); }

        public object Units
        {
            get => UnitsText ?? m_parameter.UnitsText;
            set
            {
                string units = value?.ToString();
                if (!UnitsEvaluator.IsUnit(units))
                {
                    throw HostErrors.InvalidArgument("Unknown units '" + units + "'.");
                }

                Set(() => UnitsText = units);
            }
        }

        public CustomPropertyPrecisionEnum Precision { get => m_precision; set => Set(() => m_precision = value); }

        public bool ShowUnitsString { get => m_showUnits; set => Set(() => m_showUnits = value); }

        public bool ShowLeadingZeros { get => m_leadingZeros; set => Set(() => m_leadingZeros = value); }

        public bool ShowTrailingZeros { get => m_trailingZeros; set => Set(() => m_trailingZeros = value); }

        private void Set(Action change)
        {
            change();
            m_parameter.SyncProperty();
        }

        internal void Load(HostFileSection section)
        {
            m_type = section.Text("format.type") == "number" ? CustomPropertyTypeEnum.kNumberPropertyType : CustomPropertyTypeEnum.kTextPropertyType;
            UnitsText = section["format.units"];
            m_precision = (CustomPropertyPrecisionEnum)(int)section.Number("format.precision", 2);
            m_showUnits = section.Flag("format.showunits", true);
            m_leadingZeros = section.Flag("format.leadingzeros", true);
            m_trailingZeros = section.Flag("format.trailingzeros");
        }

        internal void Store(HostFileSection section)
        {
            section.Set("format.type", m_type == CustomPropertyTypeEnum.kNumberPropertyType ? "number" : "text")
                .Set("format.units", UnitsText).Set("format.precision", (int)m_precision)
                .Set("format.showunits", m_showUnits).Set("format.leadingzeros", m_leadingZeros).Set("format.trailingzeros", m_trailingZeros);
        }
    }

    /// <summary>Units and expressions as the host reads them: numbers with units, parameter names, + - * / and brackets.</summary>
    public static partial class UnitsEvaluator
    {
        /// <summary>
        /// Only these sixteen unit strings are known here, and IsUnit rejects any other, so the
        /// Units setters and UnitsOf throw for them. Inventor accepts many more units.
        /// </summary>
        private static readonly Dictionary<string, double> s_toInternal = new Dictionary<string, double>(StringComparer.Ordinal)
        {
            ["mm"] = 0.1, ["cm"] = 1, ["m"] = 100, ["in"] = 2.54, ["ft"] = 30.48,
            ["deg"] = Math.PI / 180, ["rad"] = 1, ["kg"] = 1, ["g"] = 0.001, ["ul"] = 1,
            ["mm^2"] = 0.01, ["cm^2"] = 1, ["m^2"] = 10000, ["mm^3"] = 0.001, ["cm^3"] = 1, ["m^3"] = 1000000,
        };

        public static bool IsUnit(string units) => units != null && s_toInternal.ContainsKey(units);

        public static double ToInternal(double value, string units) => value * (IsUnit(units) ? s_toInternal[units] : 1);

        public static double FromInternal(double value, string units) => value / (IsUnit(units) ? s_toInternal[units] : 1);

        /// <summary>An internal value as an expression in the given units ("25 mm").</summary>
        public static string Expression(double value, string units) =>
            Math.Round(FromInternal(value, units), 10).ToString("0.##########", CultureInfo.InvariantCulture) + " " + units;

        public static bool References(string expression, string name) =>
            Tokens(expression ?? "").Any(token => token == name);

        /// <summary>Evaluates to internal units; a bare number takes the parameter's units.</summary>
        public static double Evaluate(string expression, string defaultUnits, Func<string, double?> parameter)
        {
            List<string> tokens = Tokens(expression ?? "");
            int position = 0;
            try
            {
                double value = Sum(tokens, ref position, defaultUnits, parameter);
                if (position != tokens.Count || double.IsNaN(value) || double.IsInfinity(value))
                {
                    throw new FormatException();
                }

                return value;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentOutOfRangeException)
            {
                throw HostErrors.InvalidArgument("The expression '" + expression + "' is not valid.");
            }
        }

        private static List<string> Tokens(string text)
        {
            List<string> tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsDigit(c) || c == '.')
                {
                    int start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.' || text[i] == 'e' || text[i] == 'E'))
                    {
                        i++;
                    }

                    tokens.Add(text.Substring(start, i - start));
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || (text[i] == '^' && i + 1 < text.Length && char.IsDigit(text[i + 1]))))
                    {
                        i++;
                    }

                    tokens.Add(text.Substring(start, i - start));
                }
                else
                {
                    // Any other character, such as ^, becomes a one-character token that no parse
                    // step accepts. So a power like d0 ^ 2, which Inventor evaluates, makes the
                    // expression invalid here. Written as d0^2, it is read as one name that
                    // matches no parameter. Here ^ is kept only inside unit names like mm^2.
                    tokens.Add(c.ToString());
                    i++;
                }
            }

            return tokens;
        }

        private static double Sum(List<string> tokens, ref int position, string units, Func<string, double?> parameter)
        {
            double value = Product(tokens, ref position, units, parameter);
            while (position < tokens.Count && (tokens[position] == "+" || tokens[position] == "-"))
            {
                string op = tokens[position++];
                double right = Product(tokens, ref position, units, parameter);
                value = op == "+" ? value + right : value - right;
            }

            return value;
        }

        private static double Product(List<string> tokens, ref int position, string units, Func<string, double?> parameter)
        {
            double value = Factor(tokens, ref position, units, parameter);
            while (position < tokens.Count && (tokens[position] == "*" || tokens[position] == "/"))
            {
                string op = tokens[position++];
                // A factor of a product counts as unitless (d0 * 2), as the host reads it.
                double right = Factor(tokens, ref position, "ul", parameter);
                value = op == "*" ? value * right : value / right;
            }

            return value;
        }

        private static double Factor(List<string> tokens, ref int position, string units, Func<string, double?> parameter)
        {
            if (position >= tokens.Count)
            {
                throw new FormatException();
            }

            string token = tokens[position++];
            if (token == "-")
            {
                return -Factor(tokens, ref position, units, parameter);
            }

            if (token == "(")
            {
                double inner = Sum(tokens, ref position, units, parameter);
                if (position >= tokens.Count || tokens[position++] != ")")
                {
                    throw new FormatException();
                }

                return inner;
            }

            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                if (position < tokens.Count && IsUnit(tokens[position]))
                {
                    return ToInternal(number, tokens[position++]);
                }

                return ToInternal(number, units);
            }

            // Any name that is not another parameter ends in a FormatException. So functions such
            // as sqrt(x) or sin(x), which Inventor evaluates, make the expression invalid in this
            // stub.
            double? referenced = parameter(token);
            if (referenced.HasValue)
            {
                return referenced.Value;
            }

            throw new FormatException();
        }
    }
}
