/*
 * Builds query conditions as Newtonsoft JSON trees through static factory methods, each returning
 * a CloudClause that wraps one JObject. Leaf factories produce eq, range, in and prefix nodes
 * keyed by "type" and "field". NotEquals nests an eq node under a "not" node, and And/Or gather
 * the JSON of other clauses into a "clauses" array, so trees of any depth are built from the
 * bottom up. Code in the same assembly reads the finished tree through ToJson. Checks that run
 * before a try block reach the caller as ArgumentException; failures inside a try are rewrapped,
 * as a plain Exception in most factories and as ArgumentException in And and Or.
 */
using System;
using Newtonsoft.Json.Linq;

public class CloudClause 
{
    /// <summary>
    /// Each factory sets this before returning its new instance; a bare instance from the
    /// constructor leaves it null.
    /// </summary>
    private JObject mJson;

    /// <summary>
    /// Leaves mJson null, so an instance is only usable once a factory below has filled it in.
    /// </summary>
    private CloudClause () 
    {
        // This is a private constructor.
        // To prevent developers from initiating this class.
    }

    /// <summary>
    /// Combines clauses so that all must hold, adding each clause's JSON to the array in argument
    /// order. Example: And(GreaterThanOrEqual("age", 18), LessThan("age", 65)) yields
    /// {"type":"and","clauses":[{"type":"range","field":"age","lowerLimit":18,"lowerIncluded":true},{"type":"range","field":"age","upperLimit":65,"upperIncluded":false}]}.
    /// </summary>
    public static CloudClause And(params CloudClause[] clauses) {
        if (clauses == null) {
            throw new ArgumentException ("Clause can not be null");
        }

        // An array length is never negative, so this only rejects an empty array, such as the one
        // produced when And() is called with no arguments.
        if (clauses.Length <= 0) {
            throw new ArgumentException ("No clause found");
        }

        // If and only contains 1 clause, just return that clause
        if (clauses.Length == 1) {
            // The lone element is returned as the same instance, without the null check the loop
            // applies, so the result is that argument itself and not a new "and" node.
            return clauses [0];
        }

        // construct 
        // {
        //    "type":"and",
        //    "clauses":[
        //        $clause,
        //        $clause
        //    ]
        // }
        CloudClause clause = new CloudClause ();
        try {
			JObject json = new JObject ();
			json.Add("type", "and");
			JArray array = new JArray ();
		    for (int i = 0; i < clauses.Length; ++i) {
		        CloudClause c = clauses [i];
		        // This throw happens inside the try, so the caller gets it as the inner exception
		        // of the ArgumentException below, not directly.
		        if (c == null) {
		            throw new ArgumentException ("clause is null");
		        }
		        array.Add (c.ToJson());
		    }
			json.Add("clauses", array);
            clause.mJson = json;
        } catch (Exception e) {
            throw new ArgumentException ("Invalid arugment.", e);
        }
        return clause;
    }

	/// <summary>
	/// Accepts only non-null values boxed as int, long, double, bool or string; anything else, such
	/// as a float or a DateTime, throws with its runtime type in the message. NotEquals passes its
	/// already-typed argument, so for the value-type overloads this check always passes and only a
	/// null string can fail it.
	/// </summary>
	private static void CheckInstance1(object obj) {
		if(obj == null) {
			throw new ArgumentException("value is null");
		}

		if(!(obj is int) && !(obj is long) && !(obj is double) && !(obj is bool) && !(obj is string)) {
			throw new ArgumentException("Unsupported type: " + obj.GetType());
		}
	}

	/// <summary>
	/// Same type filter as CheckInstance1 but with bool excluded and no separate null check.
	/// </summary>
	private static void CheckInstance2(object obj) {
		if(!(obj is int) && !(obj is long) && !(obj is double) && !(obj is string)) {
			throw new ArgumentException("Unsupported type: " + obj.GetType());
		}
	}

    // construct Json, with form
    // {
    //   "type":"eq",
    //   "field": key,
    //   "value": value
    // }
    public static CloudClause Equals(string key, bool value) {
        // A null key is rejected here, outside the try, so it reaches the caller as
        // ArgumentException rather than wrapped.
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        // clause is assigned only after every Add has succeeded, so a partly built object is never
        // returned.
        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "eq");
			res.mJson.Add("field", key);
			// The bool is stored as a JSON true/false; the overloads below differ only in the CLR
			// type stored under "value".
			res.mJson.Add("value", value);
            clause = res;
        } catch (Exception e) {
            // Any failure while building is rethrown as a plain Exception with the cause as inner
            // exception, so a caller that catches only ArgumentException will not catch it.
            throw new Exception ("Invalid param given!", e);
        }
        return clause;

    }

    /// <summary>
    /// Same eq node as the bool overload, with the value stored as a JSON number.
    /// </summary>
    public static CloudClause Equals(string key, double value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "eq");
			res.mJson.Add("field", key);
			res.mJson.Add("value", value);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;

    }

    /// <summary>
    /// The int is stored as a JSON integer, so Equals("age", 3) gives "value":3, while the double
    /// overload called with 3.0 gives "value":3.0.
    /// </summary>
    public static CloudClause Equals(string key, int value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "eq");
			res.mJson.Add("field", key);
			res.mJson.Add("value", value);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;

    }

    public static CloudClause Equals(string key, long value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "eq");
			res.mJson.Add("field", key);
			res.mJson.Add("value", value);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;

    }

    /// <summary>
    /// The DateTime is kept as a date JValue; its text form is decided when the JSON is serialized,
    /// not here.
    /// </summary>
    public static CloudClause Equals(string key, DateTime value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "eq");
			res.mJson.Add("field", key);
			res.mJson.Add("value", value);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;

    }

    /// <summary>
    /// Only the key is null-checked; the value string is added as given, unlike in StartsWith and
    /// NotEquals, which reject a null value.
    /// </summary>
    public static CloudClause Equals(string key, string value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "eq");
			res.mJson.Add("field", key);
			res.mJson.Add("value", value);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;

    }

    /// <summary>
    /// Builds a one-sided range: only the lower bound is written, and lowerIncluded false makes the
    /// comparison strict. Example: GreaterThan("score", 10.5) gives
    /// {"type":"range","field":"score","lowerLimit":10.5,"lowerIncluded":false}. No upper keys are
    /// added, so bounding both sides takes an And of two range clauses.
    /// </summary>
    public static CloudClause GreaterThan(string key, double value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("lowerLimit", value);
			res.mJson.Add("lowerIncluded", false);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause GreaterThan(string key, int value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("lowerLimit", value);
			res.mJson.Add("lowerIncluded", false);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause GreaterThan(string key, long value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("lowerLimit", value);
			res.mJson.Add("lowerIncluded", false);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// The string becomes the lower limit without a null check of its own.
    /// </summary>
    public static CloudClause GreaterThan(string key, string value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("lowerLimit", value);
			res.mJson.Add("lowerIncluded", false);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Identical to GreaterThan except that lowerIncluded is true, making the bound inclusive:
    /// GreaterThanOrEqual("age", 18) gives lowerLimit 18 with lowerIncluded true.
    /// </summary>
    public static CloudClause GreaterThanOrEqual(string key, double value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("lowerLimit", value);
			res.mJson.Add("lowerIncluded", true);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause GreaterThanOrEqual(string key, int value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("lowerLimit", value);
			res.mJson.Add("lowerIncluded", true);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause GreaterThanOrEqual(string key, long value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("lowerLimit", value);
			res.mJson.Add("lowerIncluded", true);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause GreaterThanOrEqual(string key, string value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("lowerLimit", value);
			res.mJson.Add("lowerIncluded", true);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Builds an "in" node listing the accepted values in argument order, with duplicates kept as
    /// given. An empty array is rejected with the same "value is null" message as a null one.
    /// </summary>
    public static CloudClause InWithDoubleValue(string key, params double[] value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }
        // Checked before the try, so both a null and an empty array reach the caller as
        // ArgumentException.
        if (value == null || value.Length == 0) {
            throw new ArgumentException ("value is null");
        }
        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "in");
			res.mJson.Add("field", key);
            JArray array = new JArray ();
            // Example: InWithDoubleValue("price", 1.5, 2.0) yields
            // {"type":"in","field":"price","values":[1.5,2.0]}.
            foreach(double o in value) {
				array.Add(o);
            }
			res.mJson.Add("values", array);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Same "in" node as the double version but with int elements: InWithIntValue("level", 1, 2, 2)
    /// gives "values":[1,2,2].
    /// </summary>
    public static CloudClause InWithIntValue(string key, params int[] value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }
        if (value == null || value.Length == 0) {
            throw new ArgumentException ("value is null");
        }
        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "in");
			res.mJson.Add("field", key);
			JArray array = new JArray();
            foreach(int o in value) {
				array.Add(o);
            }
			res.mJson.Add("values", array);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Same "in" node with long elements, so values beyond the int range are kept exactly.
    /// </summary>
    public static CloudClause InWithLongValue(string key, params long[] value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }
        if (value == null || value.Length == 0) {
            throw new ArgumentException ("value is null");
        }
        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "in");
			res.mJson.Add("field", key);
			JArray array = new JArray();
            foreach(long o in value) {
				array.Add(o);
            }
			res.mJson.Add("values", array);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Like the numeric versions, except that each element is also checked for null inside the
    /// loop.
    /// </summary>
    public static CloudClause InWithStringValue(string key, params string[] value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }
        if (value == null || value.Length == 0) {
            throw new ArgumentException ("value is null");
        }
        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "in");
			res.mJson.Add("field", key);
			JArray array = new JArray();
            foreach(string o in value) {
				// This throw happens inside the try, so unlike the empty-array check above it
				// reaches the caller wrapped in a plain Exception, and no partial list is
				// returned.
				if (o == null) {
					throw new ArgumentException ("value is null");
				}
				array.Add(o);
            }
			res.mJson.Add("values", array);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Mirrors GreaterThan on the upper side: only upperLimit is set, with upperIncluded false.
    /// LessThan("age", 65) gives
    /// {"type":"range","field":"age","upperLimit":65,"upperIncluded":false}.
    /// </summary>
    public static CloudClause LessThan(string key, double value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("upperLimit", value);
			res.mJson.Add("upperIncluded", false);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause LessThan(string key, int value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("upperLimit", value);
			res.mJson.Add("upperIncluded", false);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause LessThan(string key, long value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("upperLimit", value);
			res.mJson.Add("upperIncluded", false);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause LessThan(string key, string value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("upperLimit", value);
			res.mJson.Add("upperIncluded", false);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Inclusive upper bound: upperIncluded is true, so LessThanOrEqual("age", 65) marks 65 itself
    /// as included.
    /// </summary>
    public static CloudClause LessThanOrEqual(string key, double value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("upperLimit", value);
			res.mJson.Add("upperIncluded", true);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause LessThanOrEqual(string key, int value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("upperLimit", value);
			res.mJson.Add("upperIncluded", true);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause LessThanOrEqual(string key, long value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("upperLimit", value);
			res.mJson.Add("upperIncluded", true);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause LessThanOrEqual(string key, string value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "range");
			res.mJson.Add("field", key);
			res.mJson.Add("upperLimit", value);
			res.mJson.Add("upperIncluded", true);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Wraps an eq node in a not node: NotEquals("status", true) gives
    /// {"type":"not","clause":{"type":"eq","field":"status","value":true}}.
    /// </summary>
    public static CloudClause NotEquals(string key, bool value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

		// Boxes the bool to pass the type filter, which cannot fail for this overload.
		CheckInstance1(value);

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "not");
			// Equals repeats the key check and its own wrapping, so a failure there arrives as an
			// Exception nested inside the Exception thrown below, two levels deep.
			res.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause NotEquals(string key, double value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

		CheckInstance1(value);

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "not");
			res.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause NotEquals(string key, int value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

		CheckInstance1(value);

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "not");
			res.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause NotEquals(string key, long value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

		CheckInstance1(value);

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "not");
			res.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    public static CloudClause NotEquals(string key, string value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }

		// In this overload the check matters: a null string fails it and throws ArgumentException
		// before any JSON is built.
		CheckInstance1(value);

        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "not");
			res.mJson.Add("clause", CloudClause.Equals(key, value).ToJson());
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Same steps as And, with type "or": a single clause comes back unchanged, a null or empty
    /// array throws, and a null element is rewrapped as ArgumentException.
    /// </summary>
    public static CloudClause Or(params CloudClause[] clauses) {
        if (clauses == null) {
            throw new ArgumentException ("Clause can not be null");
        }

        if (clauses.Length <= 0) {
            throw new ArgumentException ("No clause found");
        }

        // If or only contains 1 clause, just return that clause
        if (clauses.Length == 1) {
            return clauses [0];
        }

        // construct 
        // {
        //    "type":"or",
        //    "clauses":[
        //        $clause,
        //        $clause
        //    ]
        // }
        CloudClause clause = new CloudClause ();
        try {
			JObject json = new JObject ();
			json.Add("type", "or");
			JArray array = new JArray ();
		    for (int i = 0; i < clauses.Length; ++i) {
		        CloudClause c = clauses [i];
		        if (c == null) {
		            throw new ArgumentException ("clause is null");
		        }
		        array.Add (c.ToJson());
		    }
			json.Add("clauses", array);
            clause.mJson = json;
        } catch (Exception e) {
            throw new ArgumentException ("Invalid arugment.", e);
        }
        return clause;
    }

    /// <summary>
    /// Builds a prefix node and, unlike the other string factories, rejects a null value before the
    /// try; an empty string passes the check.
    /// </summary>
    public static CloudClause StartsWith(string key, string value) {
        if (key == null) {
            throw new ArgumentException ("key is null");
        }
        if (value == null) {
            throw new ArgumentException ("value is null");
        }
        CloudClause clause;
        CloudClause res = new CloudClause ();
        try {
            res.mJson = new JObject ();
			res.mJson.Add("type", "prefix");
			res.mJson.Add("field", key);
			res.mJson.Add("prefix", value);
            clause = res;
        } catch (Exception e) {
			throw new Exception ("Invalid param given!", e);
        }
        return clause;
    }

    /// <summary>
    /// Returns the stored JObject itself rather than a copy, so edits made through it change this
    /// clause. And, Or and NotEquals use it to nest child nodes.
    /// </summary>
    internal JObject ToJson() {
        return mJson;
    }

}
