/*
 * Moves a car model's transform with DOTween, either along a waypoint path or straight to a single
 * point. DriveByPathBuilder passes a PathBuilder's waypoints and length to DriveByWayPoints.
 * DriveByWayPoints builds a Catmull-Rom 3D path tween whose duration is length divided by
 * model.Speed. It stores that tween in model.Tweener so other code can read or seek it. Callbacks
 * are attached only when supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Scripts.Behaviours;
using Scripts.Utils;
using UnityEngine;

namespace Scripts.Controller
{
    public static class DriverFactory
    {
        #region Flow

        public static void DriveByPathBuilder(TrafficCarModel model, PathBuilder pathBuilder,
            Action onStart = null, Action onComplete = null, Action onUpdate = null,
            Action<int> onWayPointChange = null, int gotoIndex = 0, Color? gizmoColor = null)
        {
            DriveByWayPoints(model, pathBuilder.wps, pathBuilder.PathLength, onStart, onComplete,
                onUpdate, onWayPointChange, gotoIndex, gizmoColor);
        }

        public static void DriveByWayPoints(TrafficCarModel model, Vector3[] wayPoints, float length,
            Action onStart = null, Action onComplete = null, Action onUpdate = null,
            Action<int> onWayPointChange = null, int gotoIndex = 0, Color? gizmoColor = null)
        {
            // To start partway, the path is cut to begin at the waypoint before gotoIndex and its
            // length is measured again. For example, gotoIndex 3 on 8 points keeps indexes 2 to 7,
            // and gotoIndex becomes 0.
            if (gotoIndex > 0)
            {
                List<Vector3> wpList = new List<Vector3>();
                for (int i = gotoIndex - 1; i < wayPoints.Length; i++)
                {
                    wpList.Add(wayPoints[i]);
                }

                length = new PathBuilder(wpList.ToArray(), 10).length;
                wayPoints = wpList.ToArray();
                gotoIndex = 0;
            }            

            // Places the car on the start waypoint so the tween does not begin from wherever the
            // car was.
            model.transform.position = wayPoints[gotoIndex];
            var carTween = model.transform
                .DOPath(wayPoints, length / model.Speed, PathType.CatmullRom, PathMode.Full3D, gizmoColor: gizmoColor)
                .SetEase(Ease.Linear);
            
            model.Tweener = carTween;
            // The short look-ahead together with ToPath keeps the car facing along the curve.
            carTween.plugOptions.lookAhead = 0.01f;
            carTween.plugOptions.orientType = OrientType.ToPath;
            // Seeks to the start waypoint and starts playing.
            carTween.GotoWaypoint(gotoIndex, true);
            if (onStart != null) carTween.OnStart(onStart.Invoke);
            if (onComplete != null) carTween.OnComplete(onComplete.Invoke);
            if (onUpdate != null) carTween.OnUpdate(onUpdate.Invoke);
            if (onWayPointChange != null) carTween.OnWaypointChange(onWayPointChange.Invoke);
        }

        public static void DriveToPoint(TrafficCarModel model, Vector3 target, Action onStart = null,
            Action onComplete = null)
        {
            var carTransform = model.transform;
            // Kills every tween on this transform, including a running path tween, so the straight
            // move does not fight it.
            carTransform.DOKill();
            // Duration is distance over speed, so the car moves at the same pace as on paths, and
            // a zero distance gives a zero-length tween.
            var tween = carTransform
                .DOMove(target, Vector3.Distance(carTransform.position, target) / model.Speed)
                .SetEase(Ease.Linear);
            if (onStart != null) tween.OnStart(onStart.Invoke);
            if (onComplete != null) tween.onComplete = onComplete.Invoke;
        }

        #endregion
    }
}
