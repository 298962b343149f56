// Stands in for UnityEngine.JsonUtility (through Newtonsoft.Json): the fields Unity serializes, public and [SerializeField].
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	// References to UnityEngine.Object fields in the JSON: a string names an object by path ("" or "." = the object
	// being filled, "a/b" = its descendant or else a root object "a" and its child "b", "/a/b" = from a root object);
	// a component missing on the named object is added. Asset fields (Sprite, AudioClip...) take a resource path and
	// get a blank asset. A JSON object fills the referenced object (a placeholder, or a new one when the field is null).
	public static class JsonUtility
	{
		[ThreadStatic] static Stack<GameObject> s_context;

		static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityResolver(),
			ObjectCreationHandling = ObjectCreationHandling.Reuse,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null)
				return "";
			return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_settings);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			if (typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object obj = Placeholders.New(type);
			FromJsonOverwrite(json, obj);
			return obj;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null)
				throw new ArgumentNullException("objectToOverwrite");
			GameObject ctx = objectToOverwrite as GameObject ?? (objectToOverwrite is Component ? ((Component)objectToOverwrite).m_gameObject : null);
			Push(ctx);
			try
			{
				JsonSerializer.Create(s_settings).Populate(new JsonTextReader(new System.IO.StringReader(json)), objectToOverwrite);
			}
			finally
			{
				s_context.Pop();
			}
			if (objectToOverwrite is Component && ((Component)objectToOverwrite).m_filled)
				Placeholders.Fill((Component)objectToOverwrite, ctx);
		}

		static void Push(GameObject ctx)
		{
			if (s_context == null)
				s_context = new Stack<GameObject>();
			s_context.Push(ctx);
		}

		static GameObject Context { get { return s_context != null && s_context.Count > 0 ? s_context.Peek() : null; } }

		static bool IsObjectRef(Type t) { return typeof(Object).IsAssignableFrom(t); }

		class UnityResolver : DefaultContractResolver
		{
			// Engine objects are filled field by field, even those that are also collections (Transform).
			protected override JsonContract CreateContract(Type objectType)
			{
				return IsObjectRef(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);
			}

			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				List<MemberInfo> members = new List<MemberInfo>(Placeholders.SerializedFields(objectType));
				if (IsObjectRef(objectType) && objectType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(objectType))
					members.Add(typeof(Object).GetProperty("name"));
				return members;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				Type t = p.PropertyType;
				bool collection = t.IsArray || Placeholders.IsList(t);
				p.ObjectCreationHandling = collection ? ObjectCreationHandling.Replace : ObjectCreationHandling.Reuse;
				if (IsObjectRef(t))
					p.Converter = new RefConverter();
				else if (collection && IsObjectRef(Placeholders.ElementType(t)))
					p.ItemConverter = new RefConverter();
				return p;
			}
		}

		class RefConverter : JsonConverter
		{
			public override bool CanConvert(Type objectType) { return IsObjectRef(objectType); }

			/// <summary>
			/// A live object is written as its name string, whereas Unity writes an object holding
			/// its instance ID.
			/// </summary>
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				Object o = value as Object;
				if (Object.Alive(o))
					writer.WriteValue(o.name);
				else
					writer.WriteNull();
			}

			/// <summary>
			/// Unity reads references only as instance IDs, and neither resolves strings nor
			/// creates or fills objects as this stub does.
			/// </summary>
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				switch (reader.TokenType)
				{
					case JsonToken.Null:
						return null;
					case JsonToken.String:
						return Resolve((string)reader.Value, objectType);
					case JsonToken.StartObject:
						return Fill(reader, objectType, existingValue as Object, serializer);
					default:
						reader.Skip();
						return existingValue;
				}
			}

			static Object Fill(JsonReader reader, Type type, Object target, JsonSerializer serializer)
			{
				if (!Object.Alive(target))
				{
					if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
					{
						GameObject go = Placeholders.NewObject(type.Name, 1, Context);
						target = type == typeof(GameObject) ? (Object)go : go.GetComponent(type);
					}
					else
						target = Placeholders.NewAsset(type, "");
				}
				if (target == null || target is GameObject)
				{
					reader.Skip();
					return target;
				}
				Push(target is Component ? ((Component)target).m_gameObject : Context);
				try
				{
					serializer.Populate(reader, target);
				}
				finally
				{
					s_context.Pop();
				}
				return target;
			}
		}

		static Object Resolve(string path, Type type)
		{
			if (type != typeof(GameObject) && type != typeof(Object) && !typeof(Component).IsAssignableFrom(type))
				return Resources.Load(path, type);
			GameObject ctx = Context, go = null;
			if (path == "" || path == ".")
				go = ctx;
			else
			{
				if (!path.StartsWith("/", StringComparison.Ordinal) && (object)ctx != null)
				{
					Transform t = ctx.m_transform.Find(path);
					go = (object)t != null ? t.m_gameObject : null;
				}
				if ((object)go == null)
				{
					string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
					foreach (GameObject root in Engine.LiveObjects())
					{
						if ((object)root.m_transform.m_parent != null || root.m_name != parts[0])
							continue;
						Transform t = parts.Length > 1 ? root.m_transform.Find(parts[1]) : root.m_transform;
						if ((object)t != null)
						{
							go = t.m_gameObject;
							break;
						}
					}
				}
			}
			if ((object)go == null)
			{
				Debug.LogWarning("JsonUtility: no object at '" + path + "' for a " + type.Name + " field");
				return null;
			}
			if (type == typeof(GameObject) || type == typeof(Object))
				return go;
			return go.FindOwn(type) ?? Engine.AddComponent(go, type);
		}
	}
}
