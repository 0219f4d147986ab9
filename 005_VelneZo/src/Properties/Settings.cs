// The application settings the code reads (hand-written in place of the designer-generated class).
using System.Collections.Specialized;
using System.Configuration;

namespace VelneZo.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string WorkingDirectory { get => (string)this[nameof(WorkingDirectory)]; set => this[nameof(WorkingDirectory)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ReportDirectory { get => (string)this[nameof(ReportDirectory)]; set => this[nameof(ReportDirectory)] = value; }

        [UserScopedSetting, DefaultSettingValue("USB")]
        public string ConnectionType { get => (string)this[nameof(ConnectionType)]; set => this[nameof(ConnectionType)] = value; }

        [UserScopedSetting, DefaultSettingValue("127.0.0.1:5080")]
        public string IPAddr { get => (string)this[nameof(IPAddr)]; set => this[nameof(IPAddr)] = value; }

        [UserScopedSetting, DefaultSettingValue("en")]
        public string DefaultLanguage { get => (string)this[nameof(DefaultLanguage)]; set => this[nameof(DefaultLanguage)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string TreeViewSettings { get => (string)this[nameof(TreeViewSettings)]; set => this[nameof(TreeViewSettings)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int DefaultLabeling { get => (int)this[nameof(DefaultLabeling)]; set => this[nameof(DefaultLabeling)] = value; }

        [UserScopedSetting]
        public StringCollection Directories { get => (StringCollection)this[nameof(Directories)]; set => this[nameof(Directories)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired { get => (bool)this[nameof(UpgradeRequired)]; set => this[nameof(UpgradeRequired)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool isShowFreqAreas { get => (bool)this[nameof(isShowFreqAreas)]; set => this[nameof(isShowFreqAreas)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool LF_LogYAxes { get => (bool)this[nameof(LF_LogYAxes)]; set => this[nameof(LF_LogYAxes)] = value; }

        [UserScopedSetting, DefaultSettingValue("20")]
        public double SFRA_DvcStartFr { get => (double)this[nameof(SFRA_DvcStartFr)]; set => this[nameof(SFRA_DvcStartFr)] = value; }

        [UserScopedSetting, DefaultSettingValue("2000000")]
        public double SFRA_DvcStopFr { get => (double)this[nameof(SFRA_DvcStopFr)]; set => this[nameof(SFRA_DvcStopFr)] = value; }

        [UserScopedSetting, DefaultSettingValue("100")]
        public ushort SFRA_DvcPD { get => (ushort)this[nameof(SFRA_DvcPD)]; set => this[nameof(SFRA_DvcPD)] = value; }

        [UserScopedSetting, DefaultSettingValue("10")]
        public double SFRA_DvcU { get => (double)this[nameof(SFRA_DvcU)]; set => this[nameof(SFRA_DvcU)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public ushort SFRA_DvcOptions { get => (ushort)this[nameof(SFRA_DvcOptions)]; set => this[nameof(SFRA_DvcOptions)] = value; }

        [UserScopedSetting, DefaultSettingValue("0.001")]
        public double LF_DvcStartFr { get => (double)this[nameof(LF_DvcStartFr)]; set => this[nameof(LF_DvcStartFr)] = value; }

        [UserScopedSetting, DefaultSettingValue("1000")]
        public double LF_DvcStopFr { get => (double)this[nameof(LF_DvcStopFr)]; set => this[nameof(LF_DvcStopFr)] = value; }

        [UserScopedSetting, DefaultSettingValue("10")]
        public ushort LF_DvcPD { get => (ushort)this[nameof(LF_DvcPD)]; set => this[nameof(LF_DvcPD)] = value; }

        [UserScopedSetting, DefaultSettingValue("100")]
        public double LF_DvcU { get => (double)this[nameof(LF_DvcU)]; set => this[nameof(LF_DvcU)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public ushort LF_DvcOptions { get => (ushort)this[nameof(LF_DvcOptions)]; set => this[nameof(LF_DvcOptions)] = value; }

        [UserScopedSetting, DefaultSettingValue("20")]
        public float StgTenv { get => (float)this[nameof(StgTenv)]; set => this[nameof(StgTenv)] = value; }

        [UserScopedSetting, DefaultSettingValue("50")]
        public float StgHm { get => (float)this[nameof(StgHm)]; set => this[nameof(StgHm)] = value; }
    }
}
