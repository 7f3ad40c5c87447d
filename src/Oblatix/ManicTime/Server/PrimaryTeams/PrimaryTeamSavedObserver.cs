/*
 * Turns every TeamSaved event into a request to run the primary team update one second later,
 * handled on the task pool. Start subscribes once and ignores repeat calls. Stop disposes and
 * clears the subscription, after which Start can subscribe again.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Teams;
using System.Reactive.Linq;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

public class PrimaryTeamSavedObserver
{
    private readonly IObservable<TeamSaved> _teamSavedObservable;
    private readonly PrimaryTeamUpdaterScheduler _primaryTeamUpdaterScheduler;
    private IDisposable? _subscription;

    public PrimaryTeamSavedObserver(IObservable<TeamSaved> teamSavedObservable,
        PrimaryTeamUpdaterScheduler primaryTeamUpdaterScheduler)
    {
        _teamSavedObservable = teamSavedObservable;
        _primaryTeamUpdaterScheduler = primaryTeamUpdaterScheduler;
    }

    public void Start()
    {
        if (_subscription is not null)
            return;

        _subscription = _teamSavedObservable
            .ObserveOn(Schedulers.TaskPool)
            .Subscribe(_ => { _primaryTeamUpdaterScheduler.Schedule(TimeSpan.FromSeconds(1)); });
    }

    public void Stop()
    {
        _subscription?.Dispose();
        _subscription = null;
    }
}
