/*
 * Reads an interlayer material from a JSON object token by token. Scalar properties are set
 * directly, and the shear and Young load-module arrays go to ReadLoadModules. ReadLoadModules
 * returns one entry per duration object, each holding a duration and its temperature and modulus
 * pairs. Unknown properties and the standards and stress-strain tables are skipped. Each loop
 * stops on an end token, and a flag forces one more pass when that token closes a nested value
 * rather than the current object or array. Writing is not supported.
 */
using Newtonsoft.Json;
using InterlayerMaterial = Galreren.Model.Materials.InterlayerMaterial;

namespace GlassHopper.Converter
{
    public class InterlayerMaterialFromDBComverter : JsonConverter<InterlayerMaterial>
    {
        public override InterlayerMaterial ReadJson(JsonReader reader, Type objectType, InterlayerMaterial? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Any other starting token, such as a JSON null, yields null instead of a material.
            if (reader.TokenType != JsonToken.StartObject)
                return null;

            var material = new InterlayerMaterial();
            var readLoadModule = false;
            // The reader starts on StartObject, so the first pass reads the first property name;
            // tokens that are not property names fall through to the continue.
            while (reader.TokenType != JsonToken.EndObject || readLoadModule)
            {
                readLoadModule = false;
                reader.Read();
                if (reader.TokenType != JsonToken.PropertyName)
                    continue;

                switch (reader.Value as string)
                {
                    case "id":
                        // The ReadAs calls move the reader onto the value; a JSON null there makes
                        // .Value or the Guid constructor throw.
                        material.Guid = new Guid(reader.ReadAsString()!);
                        break;
                    case "name":
                        material.Name = reader.ReadAsString();
                        break;
                    case "type":
                        material.Type = (InterlayerMaterial.InterlayerType)reader.ReadAsInt32()!;
                        break;
                    case "tensileYoungModulus":
                        material.ElasticModulusTension = reader.ReadAsDouble()!.Value;
                        break;
                    case "poissonModulus":
                        material.Ni = reader.ReadAsDouble()!.Value;
                        break;
                    case "density":
                        material.Density = reader.ReadAsDouble()!.Value;
                        break;
                    case "thermalExpansionCoefficient":
                        material.AlfaThermalExpansion = reader.ReadAsDouble()!.Value;
                        break;
                    case "standards":
                        reader.Skip();
                        break;
                    case "tensileStressStrainTable":
                        reader.Skip();
                        break;
                    case "compressiveStressStrainTable":
                        reader.Skip();
                        break;
                    case "shearLoadModules":
                        {
                            // Replaces any set already on the material with a new empty one before
                            // the parsed entries are added.
                            material.ShearModulus = new SortedSet<InterlayerMaterial.LoadDurationModules>();
                            var loadDurations = ReadLoadModules(reader);
                            material.AddLoadDurationShearModules(loadDurations);
                            // ReadLoadModules returns with the reader on the array's EndArray; the
                            // flag guarantees one more read.
                            readLoadModule = true;
                            break;
                        }
                    case "youngLoadModules":
                        {
                            material.YoungModulus = new SortedSet<InterlayerMaterial.LoadDurationModules>();
                            var loadDurations = ReadLoadModules(reader);
                            material.AddLoadDurationYoungModules(loadDurations);
                            readLoadModule = true;
                            break;
                        }
                    default:
                        reader.Skip();
                        readLoadModule = true; // a skipped object ends on its own end-object
                        break;
                }
            }
            return material;
        }

        /// <summary>
        /// Expects the reader on the property name; the first Read moves it to StartArray, and the
        /// method returns on that array's EndArray.
        /// </summary>
        static List<InterlayerMaterial.LoadDurationModules> ReadLoadModules(JsonReader reader)
        {
            reader.Read();

            var durations = new List<InterlayerMaterial.LoadDurationModules>();
            var module = new InterlayerMaterial.LoadDurationModules();
            var innerArrayEnded = false;
            // An entry is started at each StartObject and added at each EndObject; the inner loop
            // consumes the temperatureModules entries, so their end tokens never reach this
            // switch. For [{"duration":1,"temperatureModules":[{"temperature":20,"module":0.5}]}]
            // the result is one entry with duration 1 and the pair (20, 0.5).
            while (reader.TokenType != JsonToken.EndArray || innerArrayEnded)
            {
                innerArrayEnded = false;
                reader.Read();
                switch (reader.TokenType)
                {
                    case JsonToken.StartObject:
                        module = new InterlayerMaterial.LoadDurationModules();
                        break;
                    case JsonToken.EndObject:
                        durations.Add(module);
                        break;
                    case JsonToken.PropertyName:
                        switch (reader.Value as string)
                        {
                            case "duration":
                                module.LoadDuration = reader.ReadAsDouble()!.Value;
                                break;
                            case "temperatureModules":
                                {
                                    var temperatures = new List<double>();
                                    var moduli = new List<double>();
                                    reader.Read();
                                    // Reads until the temperatureModules array closes, collecting
                                    // each entry's values into two parallel lists.
                                    while (reader.TokenType != JsonToken.EndArray)
                                    {
                                        reader.Read();
                                        if (reader.TokenType != JsonToken.StartObject &&
                                            reader.TokenType != JsonToken.EndObject &&
                                            reader.TokenType == JsonToken.PropertyName)
                                        {
                                            switch (reader.Value as string)
                                            {
                                                case "temperature":
                                                    temperatures.Add(reader.ReadAsDouble()!.Value);
                                                    break;
                                                case "module":
                                                    moduli.Add(reader.ReadAsDouble()!.Value);
                                                    break;
                                                default:
                                                    reader.Skip();
                                                    break;
                                            }
                                        }
                                    }

                                    // Pairs are matched only by position, so the arrays stay
                                    // aligned only when every entry holds both keys.
                                    module.AddTemperatures(temperatures.ToArray(), moduli.ToArray());
                                    // The reader now sits on the inner EndArray, which would
                                    // otherwise end the outer loop early.
                                    innerArrayEnded = true;
                                    break;
                                }
                            default:
                                reader.Skip();
                                innerArrayEnded = true; // a skipped array ends on its own end-array
                                break;
                        }

                        break;
                }
            }

            return durations;
        }

        public override void WriteJson(JsonWriter writer, InterlayerMaterial? value, JsonSerializer serializer)
        {
            // The converter only reads; serializing a material through it throws.
            throw new NotSupportedException();
        }
    }
}
