namespace Sig.Driver
{
    using System.Collections.Generic;

    /// <summary>
    /// Report command codes sent to the pad. HIDFSH and HIDIMGB share 0x8F, so a lookup from value
    /// to name cannot tell them apart.
    /// </summary>
    internal enum CommandNames
    {
        HIDSCOPY = 0xFC,                     /* - Host biometrics report    */
        HIDDSKEY = 0x88,                     /* - Disable StrokeSync key    */
        HIDOWBUF = 0x89,                     /* - Ignore write buffer       */
        HIDGBUF = 0x8B,                      /* - Begin new display image   */
        HIDIMG = 0x8D,                       /* - Direct stroke image write */
        HIDIMGn = 0x8E,                      /* - Compressed stroke data    */
        HIDFSH = 0x8F,                       /* - Local flash request       */
        HIDIMGB = 0x8F,                      /* - HC11 stroke data buffer   */
        HIDBROFF = 0x90,                     /* - Disable background icons  */
        HIDSBCOL = 0x91,                     /* - set button back colour    */
        HIDSBBOR = 0x92,                     /* - set button back border    */
        HIDSBTXT = 0x93,                     /* - set button text           */
        HIDHFT = 0x95,                       /* - HW Host from encrypted    */
        HIDDREV2 = 0x96,                     /* - Driver register read ver 2 */
        HIDPD = 0x97,                        /* - Set/reset pen down report */
        HIDDRIVER_INFO_HID_CMD = 0x98,       /* - Get driver information */
        HIDTWBICSTART = 0x9A,                /* - Start background comp.  */
        HIDTWBICQUERY = 0x9B,                /* - Query background image status  */
        HIDTWBICREF = 0x9C,                  /* - Refer to previously downloaded background image */
        HIDTWBSTART = 0x9D,                  /* - Start/change background streaming feature */
        HIDTWBEMODE = 0x9E,                  /* - Streaming: external PC mode */
        HIDTWBBACK = 0x9F,                   /* - Streaming: background specified by hBIC */
        HIDTWBTIMER = 0xA0,                  /* - Streaming: set background timer interval */
        HIDTWBBSTART = 0xA1,                 /* - Start background streaming mode */
        HIDTWBBSTOP = 0xA2,                  /* - Stop background streaming mode */
        HIDTWBBSBUF = 0xA3,                  /* - Background streaming image request */
        HIDTWBPDATA = 0xA4,                  /* - Data point streaming mode */
        /* Customer default commands 1, no jumpers fitted: */
        HIDCDEF__DEFAULTS_HID_CMD = 0xD1,    /* - Resets all features to equivalent of orig ver002 */
        HIDCEEA__EEPROM_ACCESS_HID_CMD = 0xD2, /* - Read/write a EEPROM through the device fw  */
        HIDCDIS__DISABLE_FUNC_HID_CMD = 0xD3, /* - Disables a feature group in the operating fw */
        HIDCDATESTAMP__DATESTAMP_INFO_HID_CMD = 0xD4, /* - Read manufacturing datestamp data */
        HIDCDTYP__DEVICE_TYPE_HID_CMD = 0xD5, /* - Identify device type / tablet variant */
        HIDCFSH__FLASH_CTRL_HID_CMD = 0xD6,  /* - Flash programming via OP firmware */
        HIDCDREV3__DRV_REG_VERSION3_HID_CMD = 0xD7, /* - Read Optitilt module registry (HC11) */
        HIDCFSTAT__FLASH_STATUS_HID_CMD = 0xD8, /* - Low level flash control */
        HIDCTSENS__TEMP_SENSE_HID_CMD = 0xD9, /* - Provides access to the ambient temp. sensor */
        HIDCNVCFG__NV_CONFIG_HID_CMD = 0xDA, /* - Gen3 default config : Gen1 flow diagram + Gen3 EE */
        /*0xDB - 0xEF HIDCRSV__ Reserved for future use */
        HIDTDATA = 0xF0,                     /* - TEST: data out to driver  */
        HIDTHSHAPE = 0xF2,                   /* - Hot spot shape            */
        HIDTDIGN = 0xF3,                     /* - TEST: Digitiser modes     */
        HIDTNBLK = 0xF4,                     /* - TEST: Nvram block R/W*/
        HIDTTM = 0xF5,                       /* - TEST: Extended commands   */
        HIDTDGO = 0xF6,                      /* - TEST: Digitiser GO        */
        HIDTDMODE = 0xF7,                    /* - TEST: Generic digitiser modes */
    }

    internal class CommandsDictionary : Dictionary<int, string>
    {
    }
}
