// Stand-in for the Simatic.Debug.CLI.Commons library: the connection options that the SIMATIC AX command-line tools share.
using McMaster.Extensions.CommandLineUtils;

namespace Simatic.Debug.CLI.Commons
{
    public record ConnectionOptions(
        CommandOption<string> TargetIpOption,
        CommandOption<string> PasswordOption,
        CommandOption<string> CertificateOption)
    {
        public string TargetIp => TargetIpOption.ParsedValue;
        public string Password => PasswordOption.ParsedValue;
        public string Certificate => CertificateOption.ParsedValue;
    }

    public static class CommandLineApplicationExtensions
    {
        public static ConnectionOptions CommonOptions(this CommandLineApplication app) => new(
            app.Option<string>("-t|--target-ip", "The IP address of the PLC.", CommandOptionType.SingleValue)
                .IsRequired(),
            app.Option<string>("-p|--password", "The password of the PLC's access level.",
                CommandOptionType.SingleValue),
            app.Option<string>("--certificate", "The file of the PLC's certificate.", CommandOptionType.SingleValue));
    }
}
