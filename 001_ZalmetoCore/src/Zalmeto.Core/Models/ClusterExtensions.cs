/*
 * Keeps a cluster's photo list and its summary fields (Count, date range, MeanDate,
 * LastModifyTime) consistent. AddPhoto updates these fields one photo at a time, and
 * RecalculateDates rebuilds the count and dates from Photos. Clear empties a cluster and sets
 * StartDate to MaxValue and EndDate to MinValue, so the first AddPhoto afterwards takes both dates
 * from that photo. Clear leaves MeanDate, Id and LastModifyTime unchanged.
 */
using System;
using System.Collections.Generic;
using Zalmeto.Core.Models;

namespace Zalmeto.Core.Logic.ClusterAnalysis
{
    public static class ClusterExtensions
    {
        public static void AddPhoto(this Cluster cluster,Photo photo)
        {
            // The photo takes the cluster's Id at this moment, so the Id must be assigned before
            // photos are added.
            photo.ClusterId = cluster.Id ;
            cluster.Photos.Add(photo);
            cluster.Count += 1;
            bool datechanged = false;
            
            if (cluster.StartDate > photo.TakenDate)
            {
                cluster.StartDate = photo.TakenDate;
                datechanged = true;
            }

            if (cluster.EndDate < photo.TakenDate)
            {
                cluster.EndDate = photo.TakenDate;
                datechanged = true;
            }

            if (datechanged) //Update Mean Date
            {
                // MeanDate is the midpoint of the date range, not the average of the photo dates:
                // photos on day 1, day 1 and day 3 give day 2.
                cluster.MeanDate = cluster.StartDate + new TimeSpan((cluster.EndDate - cluster.StartDate).Ticks/2);}
            
            if (cluster.LastModifyTime < photo.FoundDate)
            {
                    cluster.LastModifyTime = photo.FoundDate;
            }
        }

        public static void RecalculateDates(this Cluster cluster)
        {
            cluster.StartDate=DateTime.MaxValue;
            cluster.EndDate = DateTime.MinValue;
            foreach (var photo in cluster.Photos)
            {
                if (cluster.StartDate > photo.TakenDate)
                {
                    cluster.StartDate = photo.TakenDate;
                }
                if (cluster.EndDate < photo.TakenDate)
                {
                    cluster.EndDate = photo.TakenDate;
                }
            }
            // An empty Photos list leaves both sentinels in place, which puts MeanDate midway
            // between DateTime.MinValue and DateTime.MaxValue.
            cluster.MeanDate = cluster.StartDate + new TimeSpan((cluster.EndDate - cluster.StartDate).Ticks / 2);
            cluster.Count = cluster.Photos.Count;
        }

        public static Cluster Clear(this Cluster cluster)
        {
            cluster.Photos = new List<Photo>();
            cluster.Count = 0 ;
            cluster.EndDate = DateTime.MinValue ;
            cluster.StartDate = DateTime.MaxValue ;
            cluster.Categories.Clear();
            cluster.MainImage = "";
            cluster.IsDeleted = false;
            return cluster;
        }
    }
}
