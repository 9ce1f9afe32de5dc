/*
 * Displays one rank star by passing its bool to StarSwitch.SetState.
 */
using UnityEngine;

class RankStar : SingleUI< StarSwitch >, IView< bool > {
    public RankStar( GameObject _go ) : base( _go ) {
    }
    public void SetData( bool _data ) {
        this.ui.SetState( _data );
    }
}
