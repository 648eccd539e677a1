/*
 * Handles level and challenge comments by passing requests to CloudStore and keeping a little
 * local state. GetLevelComment picks the highest-sentiment level comment not yet shown, saves its
 * id to DB under a per-level key, and falls back to a localized placeholder. GetChallengeComment
 * reads challenge comments either fresh from the cloud or from ChallengeManager.Comments.
 * CommentChallenge sets a flag that makes the next progress-0 read use the cached list once.
 * Sentiment keeps liked ids in memory and DB for IsSentimented, and CheckPositiveComment decides
 * from a stored last-commented stage whether a stage passes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelCommentManager:BaseManager
{
    private readonly int DEFAULT_CHALLENGE_COMMENT_COUNT = 5;
    private int[] m_levelCommentScores;
    public static LevelCommentManager Singleton { get; private set; }

    private HashSet<string> m_sentimentedComments = new HashSet<string>();
    private HashSet<string> m_defaultChallengeComments = new HashSet<string>();
    private bool m_isSkipRefreshChallengeComment = false;
    /// <summary>
    /// Registers this instance as Singleton and throws if one already exists, so a replacement can
    /// only be built after Singleton is cleared.
    /// </summary>
    public LevelCommentManager()
    {
        if (Singleton == null)
        {
            Singleton = this;
            OnCreate();
        }
        else
        { 
            throw new Exception();
        }
    }

    public override void Reload()
    {
        // Cleared first because the constructor throws while Singleton is still set.
        Singleton = null;
        new LevelCommentManager();
    }

    public void OnCreate()
    {
    }

    public void GetCommentNum(int level, Action<int> callback)
    {
        //由于BI要求 每次开启等级评论时不要多次请求，减少时间差导致结果的不一致，新增接口取出评论数量以及评论。
        CloudStore.Instance.GetStageCommentCount(level, callback, delegate
        {
        });
    }

    public void GetCommentList(int level, int targetNum, Action<List<CloudCommentData>> callback)
    {
        CloudStore.Instance.GetStageComment(level, targetNum, delegate (List<CloudCommentData> data)
        {
            callback.Invoke(data);

        },null);
    }

    //每次调用只做一次请求
    public void GetLevelComment(int level, Action<CloudCommentData> callback, Action onError = null)
    {
        // Ids already shown for this level; the set is extended with the chosen id and written
        // back under the same key.
        var showedCommentArray = DB.GetStringArray("LevelCommentShowdComments"+level);
        HashSet<string> showedComments = new HashSet<string>();
        for (int i = 0; i < showedCommentArray.Length; i++)
        {
            showedComments.Add(showedCommentArray[i]);
        }
        CloudStore.Instance.GetAllStageComment(level, delegate (List<CloudCommentData> data) {

            if (data == null||data.Count==0)
            {
                _ReturnEmptyComment(callback);
                return;
            }
            string[] saveArray = null;
            int index = 0;
            List<CloudCommentData> list = null;
            // The sort and search run in the first delegate and hand their results to the second
            // through the captured locals saveArray, index and list.
            Match3Application.Singleton.RunAsync(() => 
            {
                // Highest Sentiment first, so the first unseen entry is the best-rated new one;
                // e.g. sentiments 9 (seen), 7, 3 pick the 7.
                list = data.OrderByDescending(p=>p.Sentiment).ToList();
                for (int i = 0; i < list.Count; i++)
                {
                    if (!showedComments.Contains(list[i].Id))
                    {
                        showedComments.Add(list[i].Id);
                        saveArray = showedComments.ToArray();
                        index = i;
                        break;
                    }
                }
            },()=> 
            {
                // saveArray stays null when every comment was already shown, so the placeholder is
                // returned and nothing is saved.
                if(saveArray !=null)
                {
                    callback.Invoke(list[index]);
                    DB.SetStringArray("LevelCommentShowdComments" + level, saveArray);
                }else
                {
                    _ReturnEmptyComment(callback);
                }
            });
        }, delegate
        {
            if (onError != null)
            {
                onError.Invoke();
            }
        });
    }

    private void _ReturnEmptyComment(Action<CloudCommentData> callback)
    {
        var commentData = new CloudCommentData();
        commentData.Comment = Localization.Get("LevelCommentEmpty");
        commentData.DisplayName = Localization.Get("LevelCommentDefaultName");
        callback.Invoke(commentData);
    }

    //每次调用只做一次请求
    public void GetChallengeComment(int progress, Action<CloudCommentData> callback)
    {
        // Fetches fresh only at progress 0 and only when no flagged comment was just uploaded.
        if (progress == 0 && !m_isSkipRefreshChallengeComment)
        {
            CloudStore.Instance.GetChallangeComments(CloudLoginManager.Instance.CurrentUser.ChallengeRoomId, delegate (List<CloudCommentData> data)
            {
                // progress is 0 on this path, so this only catches an empty list.
                if (progress >= data.Count)
                {
                    _ReturnEmptyChallegeComment(callback);
                }
                else
                {
                    callback.Invoke(data[progress]);
                }

            });
        }else
        {
            if (progress == 0)
            {
                // Resets the flag, so one upload skips the refresh for a single progress-0 read.
                m_isSkipRefreshChallengeComment = false;
            }

            if (ChallengeManager.Comments == null || progress >= ChallengeManager.Comments.Count)
            {
                _ReturnEmptyChallegeComment(callback);
            }
            else
            {
                callback.Invoke(ChallengeManager.Comments[progress]);
            }
        }
   
    }

    private void _ReturnEmptyChallegeComment(Action<CloudCommentData> callback)
    {
        var commentData = new CloudCommentData();
        commentData.Comment = Localization.Get("LevelCommentChallengeEmpty");
        callback.Invoke(commentData);
    }

    public void Sentiment(int level, string commentId)
    {
        CloudStore.Instance.SentimentComment(level, commentId);
        m_sentimentedComments.Add(commentId);
        // The whole set is saved under one key shared by all levels.
        DB.SetStringArray("LevelCommentSentimentedComments", m_sentimentedComments.ToArray());
    }

    public bool IsSentimented(string id)
    {
        return m_sentimentedComments.Contains(id);
    }

    public void Comment(int level, string commentStr, Action<List<CloudCommentData>> successCallback, Action errorCallback)
    {
        CloudStore.Instance.UploadStageComment(commentStr, level, successCallback, errorCallback);
    }

    public void CommentChallenge(string commentStr, int rank, int score, Action successCallback, Action errorCallback)
    {
        // Any text outside the default set makes the next progress-0 read use
        // ChallengeManager.Comments instead of refetching.
        if (!m_defaultChallengeComments.Contains(commentStr))
        {
            m_isSkipRefreshChallengeComment = true;
        }
        CloudStore.Instance.UploadChallangeComment(commentStr, CloudLoginManager.Instance.CurrentUser.ChallengeRoomId, rank, score, successCallback, errorCallback);
    }

    /// <summary>
    /// Returns false for stages outside 1..TotalStageCount, or when a per-stage minimum score
    /// exists and exceeds score.
    /// </summary>
    public bool CheckPositiveComment(int stage, int score)
    {
        if (stage <1 || stage > CapsConfig.TotalStageCount)
        {
            return false;
        }
        if (m_levelCommentScores != null && m_levelCommentScores[stage-1] > score)
        {
            return false;
        }

        int lastCommitStage = DB.GetInt("LastLevelCommentStage");
        // With 10 stored, stage 13 passes and becomes the new stored value, stage 12 fails, and
        // stage 9 passes without updating it.
        if(stage > lastCommitStage + 2)
        {


            DB.SetInt("LastLevelCommentStage", stage);
            return true;
        }
        else if(stage < lastCommitStage)
        {
            return true;
        }
        return false;
    }

    public bool CheckCommentOpen()
    {
        // Always false, so comments are reported as closed.
        return false;
    }

}
