using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Synergy.Management.Model
{
    /// <summary>
    /// Полиморфный объект калибровки для произвольного типа канала.
    /// </summary>
    public abstract class CalibrationChannelModel
    {
        /// <summary>
        /// Any number large enough to not be a limit is used here instead. 
        /// </summary>
        private const double NullMarker = 3.0e+38;
        /// <summary>
        /// SensorID, TxID, ChannelID and ChannelTypeName are declared on this base class, so the
        /// DeclaredOnly reflection in AppendXml and FromXml never writes or reads them as prefixed
        /// elements.
        /// </summary>
        public int SensorID { get; set; }
        public int TxID { get; set; }
        public int ChannelID { get; set; }
        public string ChannelTypeName { get; set; }
        /// <summary>
        /// Every subclass property element is named with this prefix; for "LINEAR" the Gain
        /// property becomes the element LINEAR_Gain. Changing ChannelTypeName changes every element
        /// name in the XML.
        /// </summary>
        public string XmlPrefix { get { return ChannelTypeName + "_"; } }
        /// <summary>
        /// A null limit is written as NullMarker. FromXml never reads HighAlarm or LowAlarm back,
        /// because they are not declared on the subclass.
        /// </summary>
        public float? HighAlarm { get; set; }
        public float? LowAlarm { get; set; }



        /// <summary>
        /// Наращивает XmlDocument, создавая элемент Channel и добавляя его к секции Channels.
        /// </summary>
        /// <param name="xDoc">XmlDocument в который нужно добавить информацию о канале.</param>
        public void AppendXml(ref XmlDocument xDoc)
        {
            XmlNode channelElement = xDoc.CreateElement("Channel");
            XmlNode channelType = xDoc.CreateElement("ChannelType");
            XmlNode channelHigh = xDoc.CreateElement("HighAlarm");
            XmlNode channelLow = xDoc.CreateElement("LowAlarm");
            XmlAttribute channelIDAttribute = xDoc.CreateAttribute("id");

            channelIDAttribute.Value = ChannelID.ToString();
            channelType.InnerText = ChannelTypeName;
            // The conditional mixes float and double, so the whole expression is a double.
            // NullMarker 3.0e+38 is still below the float maximum of about 3.4e+38.
            channelHigh.InnerXml = (HighAlarm.HasValue ? HighAlarm.Value : NullMarker).ToString(CultureInfo.InvariantCulture);
            channelLow.InnerXml = (LowAlarm.HasValue ? LowAlarm.Value : NullMarker).ToString(CultureInfo.InvariantCulture);

            channelElement.Attributes.Append(channelIDAttribute);
            channelElement.AppendChild(channelType);
            channelElement.AppendChild(channelHigh);
            channelElement.AppendChild(channelLow);

            // DeclaredOnly keeps this to the concrete subclass's own public properties. The order
            // of the elements follows reflection order, which .NET does not guarantee.
            foreach (var PI in this.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
            {
                XmlElement nextElement = xDoc.CreateElement(string.Format(CultureInfo.InvariantCulture, "{0}{1}", this.XmlPrefix, PI.Name));
                var value = PI.GetValue(this, null);
                // A null value still produces an element, but an empty one, because the append
                // below runs unconditionally.
                if (value != null)
                {
                    if (PI.PropertyType == typeof(System.String))
                    {
                        // An empty string leaves the element empty. Whitespace-only text is
                        // written as is.
                        if (((System.String)value).Length > 0)
                            nextElement.InnerText = ((System.String)value);
                    }
                    else if (PI.Name.ToUpper(CultureInfo.InvariantCulture) == "OFFSET")
                    {
                        // Any property named Offset, in any letter case, must be a float, or this
                        // unboxing throws InvalidCastException.
                        float OffsetValue = (float)value;
                        // The int cast truncates toward zero, so 2.7 is written as "2" and -2.7 as
                        // "-2". After a round trip through FromXml, Offset reads back as 2.
                        nextElement.InnerText = string.Format(CultureInfo.InvariantCulture, "{0}", (int)OffsetValue);
                    }
                    else
                        nextElement.InnerText = string.Format(CultureInfo.InvariantCulture, "{0}", value);
                }

                channelElement.AppendChild(nextElement);
            }

            // The document must already contain a Channels element, or SelectSingleNode returns
            // null and this throws. With several Channels elements, the first in document order
            // receives the channel.
            xDoc.SelectSingleNode("//Channels").AppendChild(channelElement);
        }

        /// <summary>
        /// Наращивает XmlDocument, создавая элемент Channel и добавляя его к секции Channels.
        /// 
        /// Этот метод используется в случае если каналов на передатчике меньше чем его "вместимость".
        /// </summary>
        /// <param name="xDoc"></param>
        /// <param name="channelid"></param>
        public static void AppendEmptyChannelXml(ref XmlDocument xDoc, int channelid)
        {
            // The placeholder Channel carries only its id, with no ChannelType, alarm or setting
            // elements.
            XmlNode channelElement = xDoc.CreateElement("Channel");
            XmlAttribute channelIDAttribute = xDoc.CreateAttribute("id");

            channelIDAttribute.Value = channelid.ToString();

            channelElement.Attributes.Append(channelIDAttribute);

            xDoc.SelectSingleNode("//Channels").AppendChild(channelElement);
        }

        /// <summary>
        /// Вычитывает модель из XML
        /// </summary>
        /// <param name="channel"></param>
        public void FromXml(XmlNode channel)
        {
            // Only properties that exist on this subclass are looked up, so elements written for a
            // different channel type are ignored.
            foreach (var PI in this.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
            {
                // The leading // searches the whole document, not only the given node, so with
                // duplicate ids the first matching Channel wins. The id is inserted without
                // quotes, so it must be numeric. A missing id attribute throws here before
                // anything is set.
                string xpath = string.Format("//Channel[@id={0}]/{1}{2}", channel.Attributes["id"].Value, this.XmlPrefix, PI.Name);
                XmlNode currentChannelProperty = channel.SelectSingleNode(xpath);
                if (null != currentChannelProperty)
                {
                    Type PropType = PI.PropertyType;
                    if (PropType != typeof(System.String))
                    {
                        try
                        {
                            // This finds a Parse(string, culture) method on the property type. If
                            // none is found, parseMethod is null and Invoke throws inside the try.
                            MethodInfo parseMethod = PropType.GetMethod("Parse", new Type[] { typeof(System.String), typeof(CultureInfo) });
                            // Any failure, including an empty element written for a null value, is
                            // swallowed and the property keeps its current value.
                            PI.SetValue(this, parseMethod.Invoke(this, new object[] { currentChannelProperty.InnerText, CultureInfo.InvariantCulture }), null);
                        }
                        catch
                        { }
                    }
                    else
                    {
                        // Whitespace-only text leaves the string property unchanged. Other text is
                        // stored untrimmed.
                        if (currentChannelProperty.InnerText.Trim().Length > 0)
                            PI.SetValue(this, currentChannelProperty.InnerText, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Модель перезаписываемой калибровочной информации для Temperature-Humidity датчиков.
    /// </summary>
    public sealed class ThermisterCalibrationModel : CalibrationChannelModel
    {
        public string HardwareSerial { get; set; }
        public float CalH { get; set; }
        public float CalM { get; set; }
        public float CalL { get; set; }
        public int RawH { get; set; }
        public int RawM { get; set; }
        public int RawL { get; set; }
        /// <summary>
        /// Loadres is the one setting this model has beyond the humidity model, and it is written
        /// as THERMISTOR_Loadres.
        /// </summary>
        public float Loadres { get; set; }

        public ThermisterCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            // This string becomes the XML prefix and the ChannelType element text.
            this.ChannelTypeName = "THERMISTOR";
        }
    }
    /// <summary>
    /// Модель перезаписываемой калибровочной информации для Humidity датчиков.
    /// </summary>
    public sealed class HumidityCalibrationModel : CalibrationChannelModel
    {
        public string HardwareSerial { get; set; }
        public float CalH { get; set; }
        public float CalM { get; set; }
        public float CalL { get; set; }
        public int RawH { get; set; }
        public int RawM { get; set; }
        public int RawL { get; set; }

        public HumidityCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            this.ChannelTypeName = "HUMIDITY";
        }
    }
    /// <summary>
    /// Модель перезаписываемой калибровочной информации для Platinum датчиков.
    /// </summary>
    public sealed class PlatinumCalibrationModel : CalibrationChannelModel
    {
        public string HardwareSerial { get; set; }
        public float CalH { get; set; }
        public float CalM { get; set; }
        public float CalL { get; set; }
        public int RawH { get; set; }
        public int RawM { get; set; }
        public int RawL { get; set; }
        public string WireType { get; set; }
        public float ReferenceResistance { get; set; }

        /// <summary>
        /// These are written as PLATINUM_PTType, PLATINUM_A, PLATINUM_B and PLATINUM_C.
        /// </summary>
        public string PTType { get; set; }
        public float A { get; set; }
        public float B { get; set; }
        public float C { get; set; }

        public PlatinumCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            // "PLATINUM" is not a member name of ChannelType, whose matching entry is called
            // PT100.
            this.ChannelTypeName = "PLATINUM";
        }
    }
    /// <summary>
    /// Модель перезаписываемой калибровочной информации для Linear Input датчиков.
    /// </summary>
    public sealed class LinearCalibrationModel : CalibrationChannelModel, IDefaultChannelModel
    {
        public string HardwareSerial { get; set; }
        /// <summary>
        /// Offset is written truncated to a whole number (see AppendXml), so fractional offsets do
        /// not survive a save and reload.
        /// </summary>
        public float Offset { get; set; }
        public float Gain { get; set; }

        public LinearCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            this.ChannelTypeName = "LINEAR";
        }
    }

    /// <summary>
    /// Модель перезаписываемой калибровочной информации для UV датчиков.
    /// </summary>
    public sealed class UVCalibrationModel : CalibrationChannelModel, IDefaultChannelModel
    {
        public string HardwareSerial { get; set; }
        public float Offset { get; set; }
        public float Gain { get; set; }

        public UVCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            this.ChannelTypeName = "UV";
        }
    }

    /// <summary>
    /// Модель перезаписываемой калибровочной информации для Lux датчиков.
    /// </summary>
    public sealed class LuxCalibrationModel : CalibrationChannelModel, IDefaultChannelModel
    {
        public string HardwareSerial { get; set; }
        public float Offset { get; set; }
        public float Gain { get; set; }

        public LuxCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            this.ChannelTypeName = "LUX";
        }
    }

    /// <summary>
    /// Модель перезаписываемой калибровочной информации для Counter датчиков.
    /// </summary>
    public sealed class CounterCalibrationModel : CalibrationChannelModel, IDefaultChannelModel
    {
        public string HardwareSerial { get; set; }
        public float Offset { get; set; }
        public float Gain { get; set; }

        public CounterCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            this.ChannelTypeName = "COUNTER";
        }
    }
    /// <summary>
    /// Модель перезаписываемой калибровочной информации для TypeT_Thermocouple датчиков.
    /// </summary>
    public sealed class TypeTThermocoupleCalibrationModel : CalibrationChannelModel
    {
        public string HardwareSerial { get; set; }
        /// <summary>
        /// этот параметр отображает значение количества двоичнго кода, при заранее заданных условиях 0 уровня Т1; 
        /// </summary>
        public int CountAt0 { get; set; }
        /// <summary>
        /// этот параметр отображает значение количества двоичнго кода, при заранее заданных условиях 1 уровня Т2; 
        /// </summary>
        public int CountAtHigh { get; set; }
        /// <summary>
        /// Разность напряжений, микровольт, из уравнения Fluke.Milliamp_ThermocoupleType.TypeTCorrect
        /// </summary>
        public int uvCalibration { get; set; }

        /// <summary>
        /// Calibration High Temp ?
		/// Temperature  (˚C) that corresponds to CountAtHigh
        /// </summary>
        public float CalH { get; set; }
        /// <summary>
        /// Calibration Mid Temp ?
        /// Temperature  (˚C) that corresponds to All non-zero & non-max Count.
        /// Does not get used with any of the algorithms right now. 
        /// Just used in the super precision calibration storage
        /// </summary>
        public float CalM { get; set; }
        /// <summary>
        /// Calibration Low Temp ?
        /// Temperature  (˚C) that corresponds to CountAt0
        /// </summary>
        public float CalL { get; set; }
        /// <summary>
        ///	Measured High Temp ?
        ///  Temperature  (˚C) after correction that corresponds to CountAtHigh. 
        ///  Not used and not referenced in the firmware. 
        /// </summary>
        public float MeasuredH { get; set; }
        /// <summary>
        /// Measured Mid Temp ?
        /// Temperature  (˚C) after correction that corresponds to any non-zero & non-max Count. 
        /// Not used and not referenced in the firmware. 
        /// </summary>
        public float MeasuredM { get; set; }
        /// <summary>
        /// Measured Low Temp ?
        /// Temperature  (˚C) after correction that corresponds to zero Counts. 
        /// Not used and not referenced in the firmware. 
        /// </summary>
        public float MeasuredL { get; set; }


        public TypeTThermocoupleCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            // The prefix is "TYPET", so elements are named like TYPET_CountAt0.
            this.ChannelTypeName = "TYPET";
        }
    }


    /// <summary>
    /// Модель перезаписываемой калибровочной информации для TypeK_Thermocouple датчиков.
    /// </summary>
    public sealed class TypeKThermocoupleCalibrationModel : CalibrationChannelModel
    {
        public string HardwareSerial { get; set; }
        /// <summary>
        /// this parameter shows the value of binary code when the T1 level is 0; 
        /// </summary>
        public int CountAt0 { get; set; }
        /// <summary>
        /// this parameter shows the value of binary code when the T2 level is HIGH; 
        /// </summary>
        public int CountAtHigh { get; set; }
        /// <summary>
        /// Uvolt: Voltage difference of Fluke.Milliamp.ThermocoupleType.TypeKCorrect 
        /// </summary>
        public int uvCalibration { get; set; }

        /// <summary>
        /// Calibration High Temp?  Temperature [˚C] that corresponds to CountAtHigh)
        /// </summary>
        public float CalH { get; set; }
        /// <summary>
        /// Calibration Mid Temp ?
        /// Temperature in C that corresponds to all non-zero non-max count.
        /// Does not get used with any of the algorithms right now
        /// Just used in the super precision calibration storage
        /// </summary>
        public float CalM { get; set; }
        /// <summary>
        /// Calibration Low Temp ? Temperature [˚C] that corresponds to CountAt0
        /// </summary>
        public float CalL { get; set; }
        /// <summary>
        /// Measured High Temp ?
        ///  Temperature [˚C] AFTER correction that corresponds to CountAtHigh
        ///  Not used and not referenced in firmware.
        /// </summary>
        public float MeasuredH { get; set; }
        /// <summary>
        /// Сalibration Mid Temp ?
        /// Temperature [˚C] AFTER correction that corresponds to any other non-zero non-max counts.
        /// Not used and not referenced in firmware.
        /// </summary>
        public float MeasuredM { get; set; }
        /// <summary>
        /// Measured High Temp ?
        /// Temperature [˚C] AFTER correction that corresponds to 0 Count 
        /// Not used and not referenced in firmware.
        /// </summary>
        public float MeasuredL { get; set; }


        public TypeKThermocoupleCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            // The prefix is "TYPEK", which keeps these elements apart from the TYPET ones on other
            // channels.
            this.ChannelTypeName = "TYPEK";
        }
    }

    /// <summary>
    /// Модель перезаписываемой калибровочной информации для DifferentialPressure датчиков.
    /// </summary>
    public sealed class DifferentialPressureCalibrationModel : CalibrationChannelModel
    {
        public string HardwareSerial { get; set; }
        /// <summary>
        /// Offset here is also written truncated to a whole number.
        /// </summary>
        public float Offset { get; set; }
        public float Gain { get; set; }
        public float RefTemp { get; set; }
        /// <summary>
        /// These are eleven separate properties, ZeroOffset0 through ZeroOffset10, each written as
        /// its own DP_ZeroOffsetN element.
        /// </summary>
        public float ZeroOffset0 { get; set; }
        public float ZeroOffset1 { get; set; }
        public float ZeroOffset2 { get; set; }
        public float ZeroOffset3 { get; set; }
        public float ZeroOffset4 { get; set; }
        public float ZeroOffset5 { get; set; }
        public float ZeroOffset6 { get; set; }
        public float ZeroOffset7 { get; set; }
        public float ZeroOffset8 { get; set; }
        public float ZeroOffset9 { get; set; }
        public float ZeroOffset10 { get; set; }

        public DifferentialPressureCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            this.ChannelTypeName = "DP";
        }
    }
    /// <summary>
    /// Модель перезаписываемой калибровочной информации для Digital датчиков.
    /// </summary>
    public sealed class DigitalCalibrationModel : CalibrationChannelModel
    {
        /// <summary>
        /// Digital declares no properties, so its Channel element holds only ChannelType and the
        /// two alarm limits.
        /// </summary>
        public DigitalCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            this.ChannelTypeName = "DIGITAL";
        }
    }
    /// <summary>
    /// Модель перезаписываемой калибровочной информации для датчиков-заполнителей.
    /// </summary>
    public sealed class FillerCalibrationModel : CalibrationChannelModel
    {
        public FillerCalibrationModel(int sensorId, int txId, int channelId)
        {
            this.SensorID = sensorId;
            this.TxID = txId;
            this.ChannelID = channelId;
            // This is the only model whose type string matches a ChannelType member name with a
            // digit in it.
            this.ChannelTypeName = "FILLER1";
        }
    }
}
