/*
 * Supplies static option lists that pair ids with translation keys for workplace settings, and a
 * request handler that tells an authenticated caller whether a string parses as an IP address.
 */
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Ui;
using Oblatix.ManicTime.Shared.Workplaces.Settings;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace;

public record WorkplaceOptionItem(string Id, string TranslationKey);

public class WorkplaceUiSettingsOptionValues
{
    public static WorkplaceOptionItem[] DefaultWorkplaceOptions =
    [
        new WorkplaceOptionItem("Office", "administration.workplace.office"),
        new WorkplaceOptionItem("Remote", "administration.workplace.remote")
    ];

    /// <summary>
    /// Points at the same array instance as DefaultWorkplaceOptions, so changing an element through
    /// either field shows in both.
    /// </summary>
    public static WorkplaceOptionItem[] RuleWorkplaceOption = DefaultWorkplaceOptions;

    /// <summary>
    /// The ids come from the formatter's rule-type string, so they match whatever text
    /// FormatWorkplaceRuleType produces.
    /// </summary>
    public static WorkplaceOptionItem[] RuleWorkplaceTypeOption =
    [
        new WorkplaceOptionItem(
            WorkplaceSettingsFormatter.FormatWorkplaceRuleType(WorkplaceRuleType.ExternalIpAddress),
            "administration.workplace.externalIp"),
        new WorkplaceOptionItem(
            WorkplaceSettingsFormatter.FormatWorkplaceRuleType(WorkplaceRuleType.LocalIpAddress),
            "administration.workplace.localIp")
    ];
}

[UiRequest(UiRequestAccess.Authenticated)]
public record WorkplaceRuleIpValidationRequest(string IpAddress)
    : IRequest<WorkplaceRuleIpValidationResponse>;

public record WorkplaceRuleIpValidationResponse(bool IsValid);

public class WorkplaceRuleIpValidationRequestHandler
    : IRequestHandler<WorkplaceRuleIpValidationRequest, WorkplaceRuleIpValidationResponse>
{
    public Task<WorkplaceRuleIpValidationResponse> Handle(
        WorkplaceRuleIpValidationRequest request,
        CancellationToken cancellationToken)
    {
        // Only the success flag is used, and both parsed outputs are discarded. The result is
        // wrapped with Task.FromResult because nothing is awaited.
        var isValid = WorkplaceSettingsFormatter.TryParseIpAddress(
            request.IpAddress,
            out _,
            out _,
            null);

        return Task.FromResult(new WorkplaceRuleIpValidationResponse(isValid));
    }
}
