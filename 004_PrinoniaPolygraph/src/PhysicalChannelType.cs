/*
 * Lists the physical channel kinds with fixed values from 0 to 24, each value consecutive.
 * Pressure, temperature, movement, voice, auxiliary and digital channels are included. Each member
 * carries a Description attribute whose text equals the member name. PhysicalChannelSource and the
 * pressure and temperature providers are built from these values.
 */
using System.ComponentModel;

namespace Prinonia.Polygraph
{
    public enum PhysicalChannelType
    {
        /// <summary>
        /// Values are assigned explicitly, so reordering the declarations leaves each member's
        /// number unchanged; a new member needs its own unused value.
        /// </summary>
        [Description("AR")]
        AR = 0,

        [Description("TR")]
        TR = 1,

        [Description("ARz")]
        ARz = 2,

        [Description("TRz")]
        TRz = 3,

        [Description("BP")]
        BP = 4,

        [Description("SC")]
        SC = 5,

        [Description("SR")]
        SR = 6,

        [Description("PL")]
        PL = 7,

        [Description("FC")]
        FC = 8,

        [Description("AM")]
        AM = 9,

        [Description("AUX1")]
        AUX1 = 10,

        [Description("AUX2")]
        AUX2 = 11,

        [Description("SubjectVoice")]
        SubjectVoice = 12,

        [Description("ExaminerVoice")]
        ExaminerVoice = 13,

        [Description("Digital")]
        Digital = 14,

        /// <summary>
        /// AmbientTemp and the three per-sensor temperature members, with values 17 to 19, are
        /// separate channel kinds from the pressure channels they are named after.
        /// </summary>
        [Description("AmbientTemp")]
        AmbientTemp = 15,

        [Description("Meander")]
        Meander = 16,

        [Description("BPTemperature")]
        BPTemperature = 17,

        [Description("ARTemperature")]
        ARTemperature = 18,

        [Description("TRTemperature")]
        TRTemperature = 19,

        [Description("HeadMovement")]
        HeadMovement = 20,

        [Description("RightArmMovement")]
        RightArmMovement = 21,

        [Description("LeftArmMovement")]
        LeftArmMovement = 22,

        [Description("RightFootMovement")]
        RightFootMovement = 23,

        [Description("LeftFootMovement")]
        LeftFootMovement = 24,
    }
}
