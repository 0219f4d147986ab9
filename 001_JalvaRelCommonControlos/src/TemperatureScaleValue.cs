/*
 * Data types for TemperatureScale: readings by distance, and named joints marked along the cable.
 */
using System;

namespace JalvaRel.CommonControlos
{
    public class TemperatureScaleValue
    {
        public double Distance { get; set; }
        /// <summary>
        /// TemperatureScale treats values at or below -273.15 as missing readings.
        /// </summary>
        public double Value { get; set; }
        public override string ToString()
        {
            return string.Format("{0}; {1}", Distance, Value);
        }
    }

    public class TemperatureScaleJoint
    {
        public double Distance { get; set; }
        public string Name { get; set; }
        TemperatureScaleJointType _type;

        public TemperatureScaleJointType Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
