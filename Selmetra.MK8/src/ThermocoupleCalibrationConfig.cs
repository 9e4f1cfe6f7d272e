namespace Selmetra.MK8
{
    /// <summary>
    /// Every value here is settable and unchecked. Counts are raw A/D integers and temperatures are
    /// doubles, so keeping each Cal value consistent with its Measured reading is left to the code
    /// that fills this object.
    /// </summary>
    public class ThermocoupleCalibrationConfig : ChannelCalibrationData
    {
        /// <summary>
        /// The A/D count value when the thermocouple resistor is in input 1 (0KOhm) and the W ADC input is 0V
        /// </summary>
        public int CountAt0 { get; set; }

        /// <summary>
        /// The A/D count value when the thermocouple resistor is in input 2 (9KOhm) and the W ADC input is 0V
        /// </summary>
        public int CountAtHigh { get; set; }

        /// <summary>
        /// The A/D count value at the ADCS 16 high calibration voltage
        /// </summary>
        public int uvCalibration { get; set; }

        /// <summary>
        /// The temperature value at which the thermocouple resistor is installed (in Kelvin)
        /// When the thermocouple resistor is installed in the remote box it inputs a large resistance onto the bus.
        /// The stored temperature for that large resistance can be retrieved by using this property.
        /// </summary>
        public double CalH { get; set; }

        /// <summary>
        /// Pairs with MeasuredM, as CalH pairs with MeasuredH and CalL with MeasuredL.
        /// </summary>
        public double CalM { get; set; }

        /// <summary>
        /// The temperature value for which a very small resistance, essentially a short circuit, is input onto the bus.
        /// </summary>
        public double CalL { get; set; }

        /// <summary>
        /// The temperature reading for CalH
        /// </summary>
        public double MeasuredH { get; set; }

        /// <summary>
        /// The temperature reading for CalM and 0KOhm resistance
        /// </summary>
        public double MeasuredM { get; set; }
        
        /// <summary>
        /// The temperature reading for CalL
        /// </summary>
        public double MeasuredL { get; set; }
    }
}
