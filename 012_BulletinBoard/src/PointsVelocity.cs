/*
 * Estimates pointer velocity from recent positions. Push stores each point with
 * Environment.TickCount in a queue bounded by the capacity, dropping the oldest entry once the
 * queue is full. GetVelocity turns the recent steps between stored points into a velocity in units
 * per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BulletinBoard
{
    class PointsVelocity
    {

        #region Constructor

        public PointsVelocity( int capacity )
        {
            _capacity = capacity;
            _history = new Queue<KeyValuePair<Point,int>>( _capacity );
        }

        #endregion Constructor

        #region Public method

        public void Push( Point pt )
        {
            if ( _capacity == _history.Count )
            {
                _history.Dequeue();
            }

            _history.Enqueue( new KeyValuePair<Point, int>( pt, Environment.TickCount ) );
        }

        /// <summary>
        /// Sums the displacements between consecutive stored points whose later sample lies within
        /// the last interval milliseconds, divides the sum by interval, and scales the result to
        /// per second. Example: with interval 100 and recent points (0,0), (10,0), (30,0), the sum
        /// is (30,0), giving (30,0)/100*1000 = (300,0). Fewer than two points, or no recent step,
        /// gives a zero vector.
        /// </summary>
        public Vector GetVelocity( int interval ) // (millisecond)
        {
            if ( _history.Count <= 1 )
            {
                return new Vector();
            }

            int currentTickCount = Environment.TickCount;

            int count = 0;
            double sumX = 0;
            double sumY = 0;

            Point prev = new Point();
            bool first = true;
            foreach ( KeyValuePair<Point, int> pair in _history )
            {
                if ( first == true )
                {
                    first = false;
                }
                else
                {
                    Vector v = pair.Key - prev;

                    // A step counts only if its later sample's tick is strictly newer than now
                    // minus interval; the earlier point of that step may be older.
                    if ( ( currentTickCount - interval ) < pair.Value )
                    {
                        sumX += v.X;
                        sumY += v.Y;
                        ++count;
                    }
                }
                prev = pair.Key;
            }

            if ( 0 == count )
            {
                return new Vector();
            }

            Vector velocity = new Vector( sumX, sumY ) / interval;

            return velocity * 1000;
        }

        #endregion Public method

        #region Private field

        private int _capacity;
        private Queue<KeyValuePair<Point, int>> _history;

        #endregion Private field
    }
}
