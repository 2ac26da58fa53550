/*
 * Runs the send pipeline around one in-memory queue of SMSMessageWrapper. Start first queues the
 * rows the store returns from GetUnCompleteWork, then starts three threads. Post drains the queue
 * through MessagePoster and requeues failures, Whisper hands new rows from the store to Push, and
 * Report runs MessageReporter. Push gives each message a serial number, saves it and then enqueues
 * it; it is called by Whisper and by SMSMessageService. Stop clears the shared static flag, waits
 * for the threads to end and saves what is still queued as Paused.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Kernel.Services;
using System.Collections;
using SydaDor.GAIA.Kernel.Entity;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    /// <summary>
    /// Owns the in-memory send queue and three threads: one posts messages from the queue, one
    /// polls the store for new messages, one pulls delivery reports.
    /// </summary>
    class MessageMain
    {
        /// <summary>
        /// Used by this class's Push, LoadUnCompleteTask and Stop; Post, Whisper and Report reach
        /// the store through their own worker objects.
        /// </summary>
        IMessageStore _messageStore;

        /// <summary>
        /// Read by all three worker loops; Stop sets it to false to end them.
        /// </summary>
        private static bool _isRunable = true;
        private Thread[] _workThreads;

        /// <summary>
        /// Enqueued by Push, which can run on caller threads and on the Whisper thread, and
        /// dequeued by the Post thread; ConcurrentQueue lets them do this without a lock.
        /// </summary>
        ConcurrentQueue<SMSMessageWrapper> _smsMessageList = new ConcurrentQueue<SMSMessageWrapper>();

        public MessageMain()
        {
            _messageStore = new MessageStore();
        }


        /// <summary>
        /// 启动
        /// </summary>
        internal void Start()
        {
            // Runs before the threads start, so saved work is already queued when Post first
            // checks the queue.
            LoadUnCompleteTask();
            int threadCount = 3;
            _workThreads = new Thread[threadCount];
            _workThreads[0] = new Thread(() => { Post(); }) { Name = "MessagePoster" };
            _workThreads[1] = new Thread(() => { Whisper(); }) { Name = "MessageWhisper" };
            _workThreads[2] = new Thread(() => { Report(); }) { Name = "MessageReporter" };

            foreach (Thread thread in _workThreads)
            {
                thread.Start();
            }
        }

        public void Push(ICollection<SMSMessage> messages)
        {
            if (!messages.IsNullOrEmpty())
            {
                foreach (SMSMessage message in messages)
                {
                    //message sequence
                    string serialNo = SequenceService.Generate("SMS_SERIAL_NO", null);

                    // The wrapper takes the message's Id, so AddMessage stores that value as both
                    // Id and OriginalId, and the duplicate checks compare it.
                    SMSMessageWrapper wrapper = new SMSMessageWrapper(message.Id, serialNo, message);

                    wrapper.Status = SMSStatus.Queued;

                    // A message whose Id is already queued is neither saved nor queued again.
                    if (!_smsMessageList.IsEmpty)
                    {
                        // 已在队列里
                        if (_smsMessageList.Any(p=>p.Id==wrapper.Id))// 重复问题
                        {
                            continue;
                        }
                    }
                    // Stored with its serial number before it is queued, so reports can find it.
                    _messageStore.AddMessage(wrapper);
                    _smsMessageList.Enqueue(wrapper);
                }

            }

        }

        internal void Stop()
        {
            // Start must have run first, because the loop below walks _workThreads, which Start
            // creates.
            Log.Debug(Constants.LogAppModule, Const.SubAppModule, "Begin stop threads");
            // The threads see the flag only between loop iterations, so a Post in progress or
            // Whisper's or Report's 5 second sleep delays the stop.
            _isRunable = false;

            // 分线程独立等待信息发送完成
            Thread.Sleep(500);
            bool isRuning = true;

            while (isRuning)
            {
                isRuning = false;

                foreach (Thread thread in _workThreads)
                {
                    // Waits for all threads to finish and polls every 500 ms, because no Join is
                    // used.
                    if (thread.ThreadState != ThreadState.Stopped)
                    {
                        isRuning = true;
                    }
                }

                if (isRuning)
                {
                    Thread.Sleep(500);
                }
            }

            for (int i = 0; i < _workThreads.Length; i++)
            {
                _workThreads[i] = null;
            }

            Log.Debug(Constants.LogAppModule, Const.SubAppModule, "Stop threads successfully.");

            //Save uncomplete Task to database
            if (!_smsMessageList.IsEmpty)
            {
                // Each leftover wrapper is saved as Paused, and a failed save is ignored so the
                // remaining wrappers are still tried.
                foreach (SMSMessageWrapper wrapper in _smsMessageList)
                {
                    wrapper.Status = SMSStatus.Paused;
                    try
                    {
                        this._messageStore.UpdateStatus(wrapper);
                    }
                    catch { }
                }

                _smsMessageList = null;
            }

            Log.Debug(Constants.LogAppModule, Const.SubAppModule, "Save uncompleted work successfully.");
        }

        private void LoadUnCompleteTask()
        {
            // These wrappers come back with their stored serial number, Status and RunTimes.
            ICollection<SMSMessageWrapper> wrappers = _messageStore.GetUnCompleteWork();

            if (!wrappers.IsNullOrEmpty())
            {
                foreach (SMSMessageWrapper wrapper in wrappers)
                {
                    // A row that another program wrote has no serial number yet: Push gives it one,
                    // stores it and queues it, as for a polled row.
                    if (string.IsNullOrEmpty(wrapper.SerialNo))
                    {
                        Push(new List<SMSMessage> { wrapper.SMSMessage });
                        continue;
                    }

                    // A row that already has a serial number is queued as read, without another
                    // AddMessage, so its stored RunTimes still counts toward Post's retry limit.
                    if (!_smsMessageList.IsEmpty)
                    {
                        if (_smsMessageList.Any(p=>p.Id == wrapper.Id))// 重复问题
                        {
                            continue; // 已在队列里
                        }
                    }

                    _smsMessageList.Enqueue(wrapper);
                }
            }
        }

        private void Post()
        {
            IMessagePoster messagePoster = new MessagePoster();

            while (_isRunable)
            {
                // With nothing queued, the thread waits 500 ms between checks.
                if (_smsMessageList.IsEmpty)
                {
                    // 无消息
                    Thread.Sleep(500);
                    continue;
                }

                SMSMessageWrapper wrapper = null;
                if (_smsMessageList.TryDequeue(out wrapper))
                {
                    //Process
                    bool result = messagePoster.Post(wrapper);

                    // MessagePoster adds one to RunTimes before each attempt, so a new message
                    // gets at most five tries. After failed tries 1 to 4, RunTimes is 1 to 4 and
                    // the message is requeued. After the fifth failure RunTimes is 5, and the
                    // wrapper leaves the queue with status Failed. Expired messages return true
                    // and are never requeued.
                    if (result == false && wrapper.RunTimes < 5)
                    {
                        // message back to list
                        if (!_smsMessageList.IsEmpty)
                        {
                            // If a wrapper with the same Id was queued in the meantime, for
                            // example by Whisper, this one is dropped rather than queued twice.
                            if (_smsMessageList.Any(p => p.Id == wrapper.Id))// 重复问题
                            {
                                continue; // 已在队列里
                            }
                        }
                        // Queued is set in memory only; the store keeps Failed until the next Post
                        // saves Sending.
                        wrapper.Status = SMSStatus.Queued;
                        _smsMessageList.Enqueue(wrapper);
                    }
                }
            }
        }

        private void Whisper()
        {
            IMessageWhisper messageWhisper = new MessageWhisper();

            while (_isRunable)
            {
                try
                {
                    // A failing poll and a failing Push are both logged here, and the loop sleeps
                    // and tries again.
                    Push(messageWhisper.GetNewMessage());
                }
                catch (Exception ex)
                {
                    Log.Exception(Constants.LogAppModule, Const.SubAppModule, ex);
                }
                Thread.Sleep(5000);
            }

        }

        private void Report()
        {
            IMessageReporter messageReporter = new MessageReporter();

            while (_isRunable)
            {
                try
                {
                    // A failing pass is logged without ending the thread.
                    messageReporter.Report();
                }
                catch (Exception ex)
                {
                    Log.Exception(Constants.LogAppModule, Const.SubAppModule, ex);
                }
                // Pulls delivery reports every 5 seconds.
                Thread.Sleep(5000);
            }
        }

    }
}
