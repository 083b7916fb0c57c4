/*
 * Approximates arc length along a curve given as a function of time from 0 to 1, so positions can
 * be found by distance instead of by time. Init samples the curve at evenly spaced times and
 * stores, for each segment end, its time and the running sum of chord lengths. The start point, at
 * time 0 and length 0, is implicit. Lookups find the segment around a time or distance and
 * interpolate linearly inside it. Init must run before any lookup, and Clear returns the table to
 * its empty state.
 */
using System;
using UnityEngine;

namespace Unity.Utils
{
    public class CurveDistanceTable
    {
        public float TotalArcLength { get; private set; }

        public int SubdivisionCount => _timesTable?.Length ?? 0;
        
        private float[] _timesTable;
        private float[] _lengthsTable;
        
        public void Init(int subdivisions, Func<float, Vector3> getPositionAt)
        {
            TotalArcLength = 0f;
            // With 4 subdivisions the stored times are 0.25, 0.5, 0.75 and 1; 0 subdivisions
            // leaves both tables empty and TotalArcLength at 0.
            _timesTable = new float[subdivisions];
            _lengthsTable = new float[subdivisions];

            var oldPos = getPositionAt(0f);
            for (var i = 1; i <= subdivisions; ++i)
            {
                float t = (float) i / subdivisions;
                var newPos = getPositionAt(t);

                TotalArcLength += Vector3.Distance(newPos, oldPos);
                oldPos = newPos;

                _timesTable[i - 1] = t;
                _lengthsTable[i - 1] = TotalArcLength;
            }
        }

        public void Clear()
        {
            TotalArcLength = 0f;
            _timesTable = null;
            _lengthsTable = null;
        }


        public float GetDistAtTime(float t)
        {
            if (TotalArcLength <= 0f || t <= 0f)
                return 0f;
            if (t >= 1f)
                return TotalArcLength;
            var i = GetNextIndexForTime(t);
            if (i < _timesTable.Length)
            {
                var nextT = _timesTable[i];
                var nextL = _lengthsTable[i];
                float prevT, prevL;
                if (i > 0)
                {
                    prevT = _timesTable[i - 1];
                    prevL = _lengthsTable[i - 1];
                }
                else
                {
                    prevT = 0;
                    prevL = 0;
                }

                // For times 0.5 and 1 with lengths 3 and 5, t = 0.75 falls in segment 1 and gives
                // 3 + 0.25 / 0.5 * 2 = 4.
                return prevL + (t - prevT) / (nextT - prevT) * (nextL - prevL);
            }
            return TotalArcLength;
        }

        public float GetTimeMoveByDist(float t, float dist)
        {
            if (TotalArcLength <= 0f)
                return 0f;
            if (dist <= 0f)
                return t;
            
            // Consumes the distance segment by segment from t. With the tables above, t = 0.25 and
            // dist 2 first uses the remaining 1.5 of segment 0 and moves to t = 0.5. It then
            // covers 0.5 of segment 1's length of 2 and returns 0.625.
            for (int i = GetNextIndexForTime(t), j = _timesTable.Length; i < j; i++)
            {
                var time1 = _timesTable[i];
                var length1 = _lengthsTable[i];
                float time0;
                float length0;
                
                if (i > 0)
                {
                    time0 = _timesTable[i - 1];
                    length0 = _lengthsTable[i - 1];
                }
                else
                {
                    time0 = 0;
                    length0 = 0;
                }
                
                var progress = (t - time0) / (time1 - time0);
                var length = (length1 - length0) * (1 - progress);
                
                // On the last segment the leftover distance is applied even if it exceeds what
                // remains, so the result can go above 1.
                if (dist <= length || i >= j - 1)
                    return t + dist / length * (time1 - t);
                dist -= length;
                t = time1;
            }

            return t;
        }

        public float GetTimeByDist(float dist)
        {
            if (dist <= 0f)
                return 0f;
            if (dist >= TotalArcLength)
                return 1f;
            var i = GetNextIndexForDist(dist);
            var nextT = _timesTable[i];
            var nextL = _lengthsTable[i];
            float prevT, prevL;
            if (i > 0)
            {
                prevT = _timesTable[i - 1];
                prevL = _lengthsTable[i - 1];
            }
            else
            {
                prevT = 0f;
                prevL = 0f;
            }

            var deltaL = nextL - prevL;
            var time = deltaL > 0f ? (dist - prevL) / deltaL : 0;
            return prevT + (nextT - prevT) * time;
        }

        private int GetNextIndexForTime(float t)
        {
            if (_timesTable == null || t <= 0f)
                return 0;
            // Returns the first segment whose end time is greater than t, so a t exactly on a
            // boundary belongs to the following segment; t of 1 or more returns the table length.
            if (t < 1f)
                for (int i = 0, j = _timesTable.Length; i < j; i++)
                    if (t < _timesTable[i])
                        return i;
            return _timesTable.Length;
        }

        private int GetNextIndexForDist(float dist)
        {
            if (_lengthsTable == null || dist <= 0f)
                return 0;
            for (int i = 0, j = _lengthsTable.Length; i < j; i++)
                if (dist < _lengthsTable[i])
                    return i;
            return _lengthsTable.Length;
        }
    }
}
