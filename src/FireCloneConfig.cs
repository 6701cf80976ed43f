/*
 * Serializable holder for the serial port name and a debug level, starting as an empty name and
 * level 0. SettingsDlg reads SerialPortName to preselect a port.
 */
using System;

[Serializable()]
public class FireCloneConfig
{
    private string m_sSerialPortName;

    private int m_iDebugLevel;

    public FireCloneConfig()
    {
        SerialPortName = "";
        DebugLevel = 0;
    }

    public string SerialPortName
    {
        get
        {
            return this.m_sSerialPortName;
        }
        set
        {
            this.m_sSerialPortName = value;
        }
    }

    public int DebugLevel
    {
        get
        {
            return this.m_iDebugLevel;
        }
        set
        {
            this.m_iDebugLevel = value;
        }
    }
}
