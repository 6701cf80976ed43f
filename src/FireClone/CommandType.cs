namespace FireClone
{
    /// <summary>
    /// The commands the module takes; each value is the command byte on the line.
    /// </summary>
    enum CommandType : byte
    {
        READ_RAM = 0x10,
        READ_ROM = 0x11,
        WRITE_RAM = 0x12,
        WRITE_ROM = 0x13,
        PROGRAM_MODE = 0x20,
        NORMAL_MODE = 0x21,
        START_PC_SESSION = 0x30,
        STOP_PC_SESSION = 0x31,
        RESET = 0x40
    }
}
